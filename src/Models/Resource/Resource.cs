namespace valrarex.Models.Resource
{
    /// <summary>
    /// The class shares its namespace's name. Code in valrarex.Models must therefore write
    /// Resource.Resource to reach it.
    /// </summary>
    public class Resource
    {

    }
}
