/*
 * Holds one sort field name and its direction; given only a name, the direction is ascending.
 */
namespace GraphQL.Client.Extensions;

public class SortInput
{
    public SortInput(string name) : this(name, SortEnumType.ASC)
    {

    }

    public SortInput(string name, SortEnumType sort)
    {
        Name = name;
        SortEnumType = sort;
    }

    public string Name { get; set; }
    public SortEnumType SortEnumType { get; set; }
}
