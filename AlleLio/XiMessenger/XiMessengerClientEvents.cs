#region Using


#endregion

namespace AlleLio.XiMessenger
{
    /// <summary>
    /// Die Ereignisdelegaten für die Schnittstelle <see cref="XiMessengerClient"/> (stellt sich als COM-Schnittstelle zur Verfügung).
    /// </summary>
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    [System.Runtime.InteropServices.GuidAttribute("423d86e6-6006-42d2-8919-7c45151e03ab")] 
    public interface IXiMessengerEvents
    {
        /// <summary>
        /// Ereignis, "MessageReceived", wenn eine Nachricht empfangen wird.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        void MessageReceived(string message);
    }

    /// <summary>
    /// Zeiger auf der Ereignisfunktion, die die Messages bearbeitet.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void MessageReceivedHandler(string message);
}
