/*
 * Bundles an item with a parameterless callback delegate, so code can carry both together and
 * invoke the callback when its task completes.
 */
namespace Barter.Models
{
    public class ItemCallback
    {
        public ItemCallback()
        {
        }

        public ItemCallback(Item item, TaskCompletedCallBack callback)
        {
            Item = item;
            Callback = callback;
        }

        public Item Item { get; set; }

        public delegate void TaskCompletedCallBack();
        public TaskCompletedCallBack Callback { get; set; }
    }
}
