using System.Collections.Generic;

namespace IXVEVO.Manageability.BiosAlias
{
    /// <summary>
    /// A plain list of alias entries, as the Builder hands them out.
    /// </summary>
    public class CollectionOf<T> : List<T>
    {
    }
}
