/*
 * Delegate for handlers that receive ButtonRunEventArgs from a button event.
 */
namespace valrarex.View
{
    public delegate void ButtonEventHandler(object sender, ButtonRunEventArgs e);
}
