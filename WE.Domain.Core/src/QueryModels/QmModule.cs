/*
 * A module snapshot on the branch reference base, with flags, a component type and an optional
 * publisher. The two constructors differ only in how the publisher arrives: as a name object that
 * may be null, or as a separate id and name.
 */
using WE.Domain.Core.Enums;
using WE.Domain.Core.QueryModels.Base;

namespace WE.Domain.Core.QueryModels;

public class QmModule : QmReferenceBranch
{
	public readonly bool IncludeInControlAll;
	public readonly bool ShowProtocol;
	public readonly bool Internal;
	public readonly bool SaveMaximumRating;
	public readonly bool IntermediateAttestation;
	public readonly ComponentType ComponentType;
	
  public readonly Guid? PublisherId;
  public readonly string? PublisherName;

	public QmModule(Guid id, int? num, string name, bool @internal, bool includeInControlAll, bool showProtocol, bool saveMaximumRating,
		bool intermediateAttestation, ComponentType componentType, QmName? publisher, Guid? filialId, string filialName,
		string userHasChanged, DateTime dateOfChange):
		base(id, num, name, filialId, filialName, userHasChanged, dateOfChange)
	{
    SaveMaximumRating = saveMaximumRating;
    Internal = @internal;
    IncludeInControlAll = includeInControlAll;
    ShowProtocol = showProtocol;
    ComponentType = componentType;
    // A null publisher leaves both publisher fields null instead of failing on the member access.
    if (publisher != null)
    {
      PublisherId = publisher.Id;
      PublisherName = publisher.Name;
    }

    IntermediateAttestation = intermediateAttestation;
  }

  /// <summary>
  /// Gives the same result when the caller already has the publisher id and name separately. They
  /// are copied as given, even if only one is null.
  /// </summary>
  public QmModule(Guid id, int? num, string name, bool @internal, bool includeInControlAll, bool showProtocol, bool saveMaximumRating,
    bool intermediateAttestation, ComponentType componentType, Guid? publisherId, string publisherName, Guid? filialId, string filialName,
    string userHasChanged, DateTime dateOfChange) :
    base(id, num, name, filialId, filialName, userHasChanged, dateOfChange)
  {
    SaveMaximumRating = saveMaximumRating;
    Internal = @internal;
    IncludeInControlAll = includeInControlAll;
    ShowProtocol = showProtocol;
    ComponentType = componentType;
    PublisherId = publisherId;
    PublisherName = publisherName;
    IntermediateAttestation = intermediateAttestation;
  }
}
