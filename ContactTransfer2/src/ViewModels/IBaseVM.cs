using Xamarin.Forms;

namespace ContactTransfer2.ViewModels
{
    /// <summary>
    /// A screen shown in the main page's grid; MainPageVM calls OnInit once its view is in place,
    /// and OnNext or OnBack from the navigation bar.
    /// </summary>
    public interface IBaseVM
    {
        View CreateView();
        void OnInit(MainPageVM mainVM);
        void OnNext(MainPageVM mainVM);
        void OnBack(MainPageVM mainVM);
    }
}
