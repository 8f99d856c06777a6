/*
 * Sort directions, ascending and descending, each carrying a readable Description label.
 */
using System.ComponentModel;

namespace GraphQL.Client.Extensions;

public enum SortEnumType
{
	[Description("Order By Ascending")]
	ASC,

	[Description("Order By Descending")]
	DESC,
}
