// Stand-in for the COM interop assembly LxHhlp10 of the LX:HELP help viewer, which can't be had
// here (COM, Windows only). It has only the members HelpProviderService calls and, instead of
// showing the help window, reports the help file and topic it is asked to open on the console.
using System;
using System.IO;

namespace LxHhlp10
{
    public enum eProductLine
    {
    }

    public enum eProductVariant
    {
    }

    public interface ILXHelp2
    {
        void CallHelp(int hWnd, string bstrFile, int lCommand, int lData);

        void CallHelpEx(int hWnd, string bstrFile, int lCommand, int lData, eProductLine productLine, eProductVariant productVariant, int isDemo);
    }

    public class LXHelpClass : ILXHelp2
    {
        public void CallHelp(int hWnd, string bstrFile, int lCommand, int lData)
        {
            Report(bstrFile, "command " + lCommand + ", topic " + lData);
        }

        public void CallHelpEx(int hWnd, string bstrFile, int lCommand, int lData, eProductLine productLine, eProductVariant productVariant, int isDemo)
        {
            Report(bstrFile, "command " + lCommand + ", topic " + lData + ", product line " + (int)productLine + ", variant " + (int)productVariant + ", demo " + isDemo);
        }

        private static void Report(string file, string details)
        {
            Console.WriteLine("LX:HELP " + file + " (" + details + ")" + (File.Exists(file) ? "" : ": file not found"));
        }
    }
}
