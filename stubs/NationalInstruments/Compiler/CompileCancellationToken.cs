// Stand-in for the host framework's CompileCancellationToken: lets a compile be cancelled cooperatively.
namespace NationalInstruments.Compiler
{
    public class CompileCancellationToken
    {
        public bool IsCancellationRequested { get; private set; }

        /// <summary>Throws <see cref="CompileCanceledException"/> once cancellation was requested.</summary>
        public void ThrowIfCanceled()
        {
            if (IsCancellationRequested)
            {
                CompileCanceledException.ThrowIt();
            }
        }
    }
}
