/*
 * Initializes the shared SessionInstance singleton on construction and exposes it through
 * Instance. If the singleton is not yet initialized, the kernel is loaded from a Fragments folder
 * next to the startup path, and then the Standard context is created. Failures are shown to the
 * user in a dialog and not rethrown, so the constructor returns and Instance may hold an
 * uninitialized session.
 */
using System;
using Tallatix.ApplicationFrame.CompositeUI;
using Tallatix.ApplicationFrame.Modules.SessionInstanceInit;
using Tallatix.BusinessComponents.Core.Objects;
using Tallatix.Common.Exceptions;
using Tallatix.Common.Exceptions.Presentation;
using System.IO;
using System.Windows.Forms;



namespace Tallatix.ApplicationFrame.Modules.SessionInstanceInitStd.Services
{
    /// <summary>
    /// Service that initializes the shared session instance
    /// (kernel and standard context)
    /// </summary>
    [Service(typeof(ISessionInstanceInitService))]
    public class SessionInstanceInitStdService : ISessionInstanceInitService
    {
        private ISessionInstance _instance;

        /// <summary>
        /// Constructor
        /// </summary>
        public SessionInstanceInitStdService()
        {
            _instance = SessionInstance.Instance;

            // Skips setup when the singleton already reports itself initialized.
            if (!_instance.Initialized)
            {
                // Declared outside the try so the error message can report it; it stays relative
                // if GetFullPath throws.
                string path = Path.Combine(Application.StartupPath, "Fragments");
                try
                {
                    path = Path.GetFullPath(path);
                    _instance = SessionInstance.Instance;
                    _instance.InitKernel(path);

                    // Erzeugt als erstes den Fusion-Context
                    _instance.InitContext("Standard");
                }
                catch (Exception exception)
                {
                    // After the dialog closes, construction continues normally.
                    ExceptionDialogs.ShowExceptionToCustomer(
                      new UserException(
                        "Tallatix Init StdService failed with: "
                        + exception.Message +
                        " \r\nFrament Path: " + path,
                        "INIT_StdService", exception.Message, exception)
                      );
                }
            }
        }

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <value>The instance.</value>
        
        public ISessionInstance Instance
        {
            get
            {
                return _instance;
            }
        }        
    }
}
