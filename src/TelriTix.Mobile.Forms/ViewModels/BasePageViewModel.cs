/*
 * Shared base for page view models; it adds nothing to BaseViewModel yet.
 */
using Toolbox.Portable.Mvvm;

namespace TelriTix.Mobile.Forms.ViewModels
{
    public class BasePageViewModel : BaseViewModel
    {
        public BasePageViewModel()
        {
        }
    }
}
