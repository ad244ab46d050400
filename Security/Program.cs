/*
 * Runs a command-line tool whose commands go into one shared list. The static constructor calls
 * one partial method per area in a fixed order, and each registers its commands with a name, usage
 * text and handler. Main runs the first command named by the first argument, passing it the
 * remaining arguments, and turns its result or exception into the exit code. Message and
 * MessageChain put exceptions on one line, and Need lets a handler reject too few arguments with
 * its usage.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Security
{
    /// <summary>
    /// The start of Security: one typed command per job (listed in the README).
    /// Each part adds its commands in its own Program.*.cs file.
    /// </summary>
    public static partial class Program
    {
        public delegate int CommandHandler(string[] args);

        public class Command
        {
            public string Name;
            public string Usage;
            public CommandHandler Run;
        }

        /// <summary>
        /// Searched in insertion order, so of two commands with one name only the first added ever
        /// runs; the usage list follows the same order.
        /// </summary>
        static readonly List<Command> Commands = new List<Command>();

        static void Add(string name, string usage, CommandHandler run)
        {
            Commands.Add(new Command { Name = name, Usage = usage, Run = run });
        }

        static partial void AddCryptoCommands();
        static partial void AddVerifyCommands();
        static partial void AddSigningCommands();
        static partial void AddSmartcardCommands();
        static partial void AddWindowCommands();
        static partial void AddProcessingCommands();
        static partial void AddTixCommands();
        static partial void AddEricCommands();
        static partial void AddElsterCommands();
        static partial void AddFrameCommands();
        static partial void AddControlCommands();
        static partial void AddCtapiCommands();

        /// <summary>
        /// A partial method with no body in any part of the class is dropped together with its
        /// call, so that area adds no commands.
        /// </summary>
        static Program()
        {
            AddCryptoCommands();
            AddVerifyCommands();
            AddSigningCommands();
            AddSmartcardCommands();
            AddWindowCommands();
            AddProcessingCommands();
            AddTixCommands();
            AddEricCommands();
            AddElsterCommands();
            AddFrameCommands();
            AddControlCommands();
            AddCtapiCommands();
        }

        [STAThread]
        public static int Main(string[] args)
        {
            // Example: 'Security.exe foo' with no command foo prints 'unknown command: foo' and
            // the usage list and returns 2; no arguments prints only the list and returns 0.
            Command command = args.Length == 0 ? null : Commands.FirstOrDefault(c => c.Name == args[0]);
            if (command == null)
            {
                if (args.Length > 0)
                    Console.Error.WriteLine("unknown command: " + args[0]);
                Console.WriteLine("usage: Security.exe COMMAND ARGS...");
                foreach (Command c in Commands)
                    Console.WriteLine("  " + c.Name + " " + c.Usage);
                return args.Length == 0 ? 0 : 2;
            }
            try
            {
                // Handlers see their own arguments from index 0; any exception they throw becomes
                // exit code 1.
                return command.Run(args.Skip(1).ToArray());
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("error: " + Message(e));
                return 1;
            }
        }

        /// <summary>The innermost message of an exception, on one line.</summary>
        public static string Message(Exception e)
        {
            // Only reflection and type-initializer wrappers are unwrapped; other exceptions keep
            // their own message even when they have an inner one.
            while (e.InnerException != null && (e is System.Reflection.TargetInvocationException || e is TypeInitializationException))
                e = e.InnerException;
            return e.GetType().Name + ": " + e.Message.Replace(Environment.NewLine, " ").Replace("\n", " ");
        }

        /// <summary>An exception's message followed by its inner exceptions' messages, on one line.</summary>
        static string MessageChain(Exception e)
        {
            string text = Message(e);
            for (Exception inner = e.InnerException; inner != null; inner = inner.InnerException)
                text += " <- " + inner.Message.Replace(Environment.NewLine, " ");
            return text;
        }

        /// <summary>Checks the argument count of a command; throws with its usage otherwise.</summary>
        static void Need(string[] args, int count, string usage)
        {
            // Main's catch prints this as 'error: ArgumentException: usage: ...' and returns 1.
            if (args.Length < count)
                throw new ArgumentException("usage: " + usage);
        }
    }
}
