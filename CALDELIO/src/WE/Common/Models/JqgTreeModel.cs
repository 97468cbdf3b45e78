/*
 * Describes one node of a tree: its id, display name, depth level, optional parent id, and leaf,
 * expanded and loaded flags. Loaded is true by default with the parameterless constructor; the
 * other constructor sets every property from its arguments.
 */
namespace WE.Common.Models
{
    public class JqgTreeModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public int Level { get; set; }
        public string? Parent { get; set; }
        public bool IsLeaf { get; set; }
        public bool Expanded { get; set; }
        public bool Loaded { get; set; } = true;

        public JqgTreeModel() { }

        public JqgTreeModel(string Id, string Name, int Level, string? Parent, bool IsLeaf, bool Expanded, bool Loaded)
        {
            this.Id = Id;
            this.Name = Name;
            this.Level = Level;
            this.Parent = Parent;
            this.IsLeaf = IsLeaf;
            this.Expanded = Expanded;
            this.Loaded = Loaded;
        }
    }
}
