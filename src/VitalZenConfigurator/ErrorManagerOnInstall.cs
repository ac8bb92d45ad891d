using System;
using System.Windows;

namespace VitalZenConfigurator
{
    /// <summary>
    /// Affiche dans la fenêtre principale les erreurs de la configuration
    /// </summary>
    public class ErrorManagerOnInstall
    {
        private static ErrorManagerOnInstall m_instance = new ErrorManagerOnInstall();

        public static ErrorManagerOnInstall Instance
        {
            get
            {
                return m_instance;
            }
        }

        /// <summary>
        /// Only the exception message is shown, replacing what errorLabel held; the cast throws
        /// unless the main window is a MainWindow.
        /// </summary>
        public void SetException(Exception er)
        {
            ((MainWindow)Application.Current.MainWindow).errorLabel.Content = er.Message;
        }
    }
}
