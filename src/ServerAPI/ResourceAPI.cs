/*
 * Declares an empty class whose only member is a parameterless constructor.
 */
namespace valrarex.ServerAPI
{
    class ResourceAPI
    {
        public ResourceAPI()
        {
        }
    }
}
