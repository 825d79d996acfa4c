/*
 * Looks up the MethodInfo of each Ssh operation that has a Begin/End pair, once, in the static
 * constructor. Ssh.BeginAsync passes one of these fields, with the call arguments, to
 * AsyncMethodResult to run on another thread. Ssh.EndAsync passes the same field back to check
 * that the IAsyncResult came from the matching Begin method. Each lookup names an exact parameter
 * list, so it picks one overload. For example, Connect resolves to the (string, int,
 * SshParameters) version rather than the one- or two-argument forms. If no Ssh method matches,
 * GetMethod leaves that field null.
 */
using System;

namespace SshShellInternals
{
    /// <summary>
    /// Provides static members to get information about methods of Ssh class.
    /// </summary>
    internal sealed class SshMethods
    {
        public static readonly System.Reflection.MethodInfo Connect;
        public static readonly System.Reflection.MethodInfo ConnectLogin;
        public static readonly System.Reflection.MethodInfo Disconnect;
        public static readonly System.Reflection.MethodInfo Login;
        public static readonly System.Reflection.MethodInfo StartCommand;
        public static readonly System.Reflection.MethodInfo StartShell;
        public static readonly System.Reflection.MethodInfo StartVirtualTerminal;

        /// <summary>
        /// The private constructor blocks instances, since the class only holds static fields.
        /// </summary>
        private SshMethods()
        {
        }

        /// <summary>
        /// Initializes the fields of <see cref="SshMethods"/> class.
        /// </summary>
        static SshMethods()
        {
            Connect = typeof(Rebex.Net.Ssh).GetMethod("Connect",
                new Type[] { typeof(string), typeof(int), typeof(Rebex.Net.SshParameters) });

            // CombinedLogin is internal, so its lookup needs the NonPublic and Instance flags. The
            // GetMethod overload used for the other fields searches public members only and would
            // not find it.
            const System.Reflection.BindingFlags bindingFlags =
                System.Reflection.BindingFlags.InvokeMethod |
                System.Reflection.BindingFlags.NonPublic |
                System.Reflection.BindingFlags.Instance;

            ConnectLogin = typeof(Rebex.Net.Ssh).GetMethod("CombinedLogin", bindingFlags,
                null, new Type[] { typeof(string), typeof(int), typeof(Rebex.Net.SshParameters),
				    typeof(string), typeof(string), typeof(Rebex.Net.SshPrivateKey)}, null);

            Disconnect = typeof(Rebex.Net.Ssh).GetMethod("Disconnect",
                new Type[0]);
            Login = typeof(Rebex.Net.Ssh).GetMethod("Login",
                new Type[] { typeof(string), typeof(string), typeof(Rebex.Net.SshPrivateKey) });
            StartCommand = typeof(Rebex.Net.Ssh).GetMethod("StartCommand",
                new Type[] { typeof(string) });
            StartShell = typeof(Rebex.Net.Ssh).GetMethod("StartShell",
                new Type[] { typeof(Rebex.TerminalEmulation.ShellMode) });
            StartVirtualTerminal = typeof(Rebex.Net.Ssh).GetMethod("StartVirtualTerminal",
                new Type[] { typeof(Rebex.TerminalEmulation.TerminalOptions), typeof(int), typeof(int) });
        }
    }
}
