/*
 * Delegate for handlers that receive PathLoadedEventArgs from a path-loaded event.
 */
namespace valrarex.Models
{
    public delegate void PathLoadedHandler(object sender, PathLoadedEventArgs e);
}
