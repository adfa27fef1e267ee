// Stand-in for Acr.UserDialogs (not served here): a loading indicator that shows until it is disposed.
using System;

namespace Acr.UserDialogs
{
    public enum MaskType { Black }

    public interface IUserDialogs
    {
        IDisposable Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null);
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; } = new Dialogs();

        sealed class Dialogs : IUserDialogs
        {
            public IDisposable Loading(string title, Action onCancel, string cancelText, bool show, MaskType? maskType) => new Indicator();
        }

        sealed class Indicator : IDisposable
        {
            public void Dispose() { }
        }
    }
}
