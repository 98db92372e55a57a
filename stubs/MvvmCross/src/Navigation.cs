// Stand-in for MvvmCross.Navigation and MvvmCross.Presenters: the navigation service and a presenter that
// keeps the stack of shown view models and plays the view's part of the view-model lifecycle.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MvvmCross.Logging;
using MvvmCross.Presenters;
using MvvmCross.Presenters.Attributes;
using MvvmCross.Presenters.Hints;
using MvvmCross.ViewModels;

namespace MvvmCross.Navigation
{
    public interface IMvxNavigationService
    {
        Task<bool> Navigate(Type viewModelType);
        Task<bool> Navigate(IMvxViewModel viewModel);
        Task<bool> Navigate<TParameter>(IMvxViewModel<TParameter> viewModel, TParameter param);
        Task<bool> Navigate<TViewModel>() where TViewModel : IMvxViewModel;
        Task<bool> Navigate<TViewModel, TParameter>(TParameter param) where TViewModel : IMvxViewModel<TParameter>;
        Task<TResult> Navigate<TViewModel, TResult>() where TViewModel : IMvxViewModelResult<TResult>;
        Task<TResult> Navigate<TViewModel, TParameter, TResult>(TParameter param) where TViewModel : IMvxViewModel<TParameter, TResult>;
        Task<bool> Close(IMvxViewModel viewModel);
        Task<bool> Close<TResult>(IMvxViewModelResult<TResult> viewModel, TResult result);
        Task<bool> ChangePresentation(MvxPresentationHint hint);
    }

    public class MvxNavigationService : IMvxNavigationService
    {
        private readonly IMvxViewPresenter _presenter;
        private readonly ILogger _log = MvxLogHost.GetLog(nameof(MvxNavigationService));

        public MvxNavigationService(IMvxViewPresenter presenter) => _presenter = presenter;

        private static TViewModel Construct<TViewModel>() => (TViewModel)Mvx.IoCProvider.IoCConstruct(typeof(TViewModel));

        // Start, Prepare, Prepare(param), then Initialize is started (not awaited, as on a device) and the view model is shown.
        private Task<bool> Show(IMvxViewModel viewModel, Action prepare = null)
        {
            _log?.LogInformation("Navigate to {ViewModel}", viewModel.GetType().Name);
            viewModel.Start();
            viewModel.Prepare();
            prepare?.Invoke();
            viewModel.InitializeTask = viewModel.Initialize();
            return _presenter.Show(new MvxViewModelRequest { ViewModelType = viewModel.GetType(), ViewModelInstance = viewModel });
        }

        // The returned task ends when the view model closes: with its result, or default when it closed without one.
        private async Task<TResult> ShowForResult<TResult>(IMvxViewModelResult<TResult> viewModel, Action prepare)
        {
            var tcs = viewModel.CloseCompletionSource = new TaskCompletionSource<object>();
            await Show(viewModel, prepare);
            try { return (TResult)await tcs.Task; }
            catch (OperationCanceledException) { return default; }
        }

        public Task<bool> Navigate(Type viewModelType) => Show((IMvxViewModel)Mvx.IoCProvider.IoCConstruct(viewModelType));
        public Task<bool> Navigate(IMvxViewModel viewModel) => Show(viewModel);
        public Task<bool> Navigate<TParameter>(IMvxViewModel<TParameter> viewModel, TParameter param) => Show(viewModel, () => viewModel.Prepare(param));
        public Task<bool> Navigate<TViewModel>() where TViewModel : IMvxViewModel => Show(Construct<TViewModel>());
        public Task<bool> Navigate<TViewModel, TParameter>(TParameter param) where TViewModel : IMvxViewModel<TParameter> => Navigate(Construct<TViewModel>(), param);

        public Task<TResult> Navigate<TViewModel, TResult>() where TViewModel : IMvxViewModelResult<TResult>
            => ShowForResult(Construct<TViewModel>(), null);

        public Task<TResult> Navigate<TViewModel, TParameter, TResult>(TParameter param) where TViewModel : IMvxViewModel<TParameter, TResult>
        {
            var viewModel = Construct<TViewModel>();
            return ShowForResult(viewModel, () => viewModel.Prepare(param));
        }

        public Task<bool> Close(IMvxViewModel viewModel)
        {
            _log?.LogInformation("Close {ViewModel}", viewModel.GetType().Name);
            return _presenter.Close(viewModel);
        }

        // The wait is detached while the view model closes, so its ViewDestroy cannot cancel it; the caller
        // gets the result once the view model is off the stack.
        public async Task<bool> Close<TResult>(IMvxViewModelResult<TResult> viewModel, TResult result)
        {
            var tcs = viewModel.CloseCompletionSource;
            viewModel.CloseCompletionSource = null;
            var closed = await Close(viewModel);
            if (closed) tcs?.TrySetResult(result);
            else viewModel.CloseCompletionSource = tcs;
            return closed;
        }

        public Task<bool> ChangePresentation(MvxPresentationHint hint) => _presenter.ChangePresentation(hint);
    }
}

namespace MvvmCross.Presenters
{
    public interface IMvxViewPresenter
    {
        Task<bool> Show(MvxViewModelRequest request);
        Task<bool> Close(IMvxViewModel viewModel);
        Task<bool> ChangePresentation(MvxPresentationHint hint);
        void AddPresentationHintHandler<THint>(Func<THint, Task<bool>> action) where THint : MvxPresentationHint;
    }

    public interface IMvxOverridePresentationAttribute
    {
        MvxBasePresentationAttribute PresentationAttribute(MvxViewModelRequest request);
    }

    // Keeps the shown view models as a stack (last = on screen) and makes the view's lifecycle calls:
    // shown: ViewCreated, ViewAppearing, ViewAppeared (the one beneath disappears);
    // closed: ViewDisappearing, ViewDisappeared, ViewDestroy (the one beneath appears again).
    public class MvxViewPresenter : IMvxViewPresenter
    {
        private readonly List<IMvxViewModel> _stack = new();
        private readonly Dictionary<Type, Func<MvxPresentationHint, Task<bool>>> _hintHandlers = new();

        public MvxViewPresenter() => AddPresentationHintHandler<MvxPopPresentationHint>(hint => PopTo(hint.ViewModelToPopTo));

        public IReadOnlyList<IMvxViewModel> Stack { get { lock (_stack) return _stack.ToList(); } }
        public IMvxViewModel Current { get { lock (_stack) return _stack.LastOrDefault(); } }

        public virtual Task<bool> Show(MvxViewModelRequest request)
        {
            var viewModel = request.ViewModelInstance;
            var below = Current;
            below?.ViewDisappearing();
            below?.ViewDisappeared();
            lock (_stack) _stack.Add(viewModel);
            viewModel.ViewCreated();
            viewModel.ViewAppearing();
            viewModel.ViewAppeared();
            return Task.FromResult(true);
        }

        public virtual Task<bool> Close(IMvxViewModel viewModel)
        {
            bool wasTop;
            lock (_stack)
            {
                if (!_stack.Contains(viewModel)) return Task.FromResult(false);
                wasTop = _stack.LastOrDefault() == viewModel;
                _stack.Remove(viewModel);
            }
            Destroy(new[] { viewModel }, wasTop);
            return Task.FromResult(true);
        }

        // Closes every view model above the topmost one of the given type; false when none of that type is shown.
        public Task<bool> PopTo(Type viewModelType)
        {
            List<IMvxViewModel> above;
            lock (_stack)
            {
                var index = _stack.FindLastIndex(viewModelType.IsInstanceOfType);
                if (index < 0) return Task.FromResult(false);
                above = _stack.Skip(index + 1).Reverse().ToList();
                _stack.RemoveRange(index + 1, above.Count);
            }
            Destroy(above, above.Count > 0);
            return Task.FromResult(true);
        }

        private void Destroy(IEnumerable<IMvxViewModel> closed, bool revealTop)
        {
            foreach (var viewModel in closed)
            {
                viewModel.ViewDisappearing();
                viewModel.ViewDisappeared();
                viewModel.ViewDestroy(true);
            }
            if (!revealTop) return;
            Current?.ViewAppearing();
            Current?.ViewAppeared();
        }

        public virtual Task<bool> ChangePresentation(MvxPresentationHint hint)
        {
            for (var type = hint.GetType(); type != null; type = type.BaseType)
            {
                Func<MvxPresentationHint, Task<bool>> handler;
                lock (_hintHandlers) _hintHandlers.TryGetValue(type, out handler);
                if (handler != null) return handler(hint);
            }
            return Task.FromResult(false);
        }

        public void AddPresentationHintHandler<THint>(Func<THint, Task<bool>> action) where THint : MvxPresentationHint
        {
            lock (_hintHandlers) _hintHandlers[typeof(THint)] = hint => action((THint)hint);
        }
    }
}

namespace MvvmCross.Presenters.Attributes
{
    public abstract class MvxBasePresentationAttribute : Attribute { }
}

namespace MvvmCross.Presenters.Hints
{
    public class MvxPopPresentationHint : MvxPresentationHint
    {
        // The presenter here always closes every view model above the target, whatever closeAll and stack say.
        public MvxPopPresentationHint(Type viewModelToPopTo, bool animated = true, bool closeAll = false, bool stack = false)
        {
            ViewModelToPopTo = viewModelToPopTo;
            Animated = animated;
            CloseAll = closeAll;
            Stack = stack;
        }

        public Type ViewModelToPopTo { get; }
        public bool Animated { get; }
        public bool CloseAll { get; }
        public bool Stack { get; }
    }
}
