// The app's presenter: when a view model is shown it reads its view's presentation (the view's own choice, else its
// Bravodex attribute): ClearBackStack closes everything shown before, a view kept off the back stack is closed when the
// next one is shown, and a modal dims the host activity until it closes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using MvvmCross.DroidX.AppCompat;
using MvvmCross.Platforms.Android.Views.Fragments;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;
using SolsaVel.Droid.Views.AppStartup;

namespace SolsaVel.Droid.Presenter
{
    public class BravodexViewPresenter : MvxViewPresenter
    {
        static readonly Dictionary<Type, Type> ViewTypes = typeof(BravodexViewPresenter).Assembly.GetTypes()
            .Where(t => !t.IsAbstract && ViewModelTypeOf(t) != null)
            .GroupBy(ViewModelTypeOf).ToDictionary(g => g.Key, g => g.First());

        readonly Dictionary<IMvxViewModel, BravodexFragmentPresentationAttribute> _presentations = new();

        static Type ViewModelTypeOf(Type type)
        {
            for (; type != null; type = type.BaseType)
                if (type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(MvxFragment<>) || type.GetGenericTypeDefinition() == typeof(MvxAppCompatActivity<>)))
                    return type.GetGenericArguments()[0];
            return null;
        }

        static BravodexFragmentPresentationAttribute PresentationOf(MvxViewModelRequest request)
        {
            var viewType = ViewTypes.GetValueOrDefault(request.ViewModelType);
            if (viewType == null) return null;
            if (typeof(IMvxOverridePresentationAttribute).IsAssignableFrom(viewType))
                return ((IMvxOverridePresentationAttribute)Activator.CreateInstance(viewType)).PresentationAttribute(request) as BravodexFragmentPresentationAttribute;
            return viewType.GetCustomAttribute<BravodexFragmentPresentationAttribute>();
        }

        public override async Task<bool> Show(MvxViewModelRequest request)
        {
            var presentation = PresentationOf(request);
            var before = Stack;
            if (!await base.Show(request)) return false;
            if (presentation == null) return true;
            _presentations[request.ViewModelInstance] = presentation;
            if (presentation.IsModal) AppStartupContainerActivity.OnShowModal();
            foreach (var shown in before.Reverse())
                if (presentation.ClearBackStack || (shown == before.Last() && _presentations.TryGetValue(shown, out var p) && !p.AddToBackStack))
                    await Close(shown);
            return true;
        }

        public override async Task<bool> Close(IMvxViewModel viewModel)
        {
            var closed = await base.Close(viewModel);
            if (closed && _presentations.Remove(viewModel, out var presentation) && presentation.IsModal) AppStartupContainerActivity.OnCloseModal();
            return closed;
        }
    }
}
