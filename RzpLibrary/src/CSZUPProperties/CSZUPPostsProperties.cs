/*
 * Position key properties, adding nothing to the inherited UID and name.
 */
using RzpLibrary.CSZUPData;
using System.Xml.Serialization;

namespace RzpLibrary.CSZUPProperties;

[Serializable]
public class CSZUPPostsProperties : BasicProperties
{

}
