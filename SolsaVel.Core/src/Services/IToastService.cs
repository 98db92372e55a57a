namespace SolsaVel.Core.Services
{
    public enum ToastDuration
    {
        /// <summary>
        /// Specifies a short toast duration.
        /// </summary>
        Short,

        /// <summary>
        /// Specifies a long toast duration.
        /// </summary>
        Long
    }

    public interface IToastService
    {
        void Show(string message, ToastDuration duration = ToastDuration.Short);

        /// <summary>
        /// A call with two strings binds to this overload, so the first string is treated as the
        /// icon name.
        /// </summary>
        void Show(string iconName, string message, ToastDuration duration = ToastDuration.Short);

        void Dismiss();
    }
}
