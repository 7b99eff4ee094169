/*
 * Holds a one-way cancellation flag that starts false and can only be set by calling Cancel.
 */
namespace FenraNex
{
    public class CancelToken
    {
        public CancelToken()
        {
            this.IsCancelled = false;
        }

        public bool IsCancelled { get; private set; }

        public void Cancel()
        {
            this.IsCancelled = true;
        }
    }
}
