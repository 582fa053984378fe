/*
 * Immutable snapshot of an app command's status, exit code and output, taken from one read of the
 * command object.
 */
namespace Google.Play.Games.OmahaInteg
{
    public class OmahaAppCommandState
    {
        internal OmahaAppCommandState(OmahaAppCommandStatus status, uint exitCode, string output)
        {
            Status = status;
            ExitCode = exitCode;
            Output = output;
        }

        public OmahaAppCommandStatus Status { get; }

        public uint ExitCode { get; }

        public string Output { get; }
    }
}
