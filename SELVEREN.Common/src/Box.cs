/*
 * Holds one settable value in a reference object that its holders share.
 */
namespace SELVEREN.Common
{
    public class Box<T>
    {
        public Box(T value)
            => this.Item = value;

        public T Item { get; set; }
    }
}
