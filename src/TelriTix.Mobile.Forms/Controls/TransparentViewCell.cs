/*
 * A ViewCell subclass that adds no members or behaviour of its own.
 */
using Xamarin.Forms;

namespace TelriTix.Mobile.Forms.Controls
{
    public class TransparentViewCell : ViewCell
    {
    }
}
