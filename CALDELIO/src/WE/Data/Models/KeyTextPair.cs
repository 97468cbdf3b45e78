/*
 * Pairs an id of any type T with a display text, settable by constructor or properties.
 */
namespace WE.Data.Models
{
    public class KeyTextPair<T>
    {
        public T Id { get; set; }

        public string Text { get; set; }

        public KeyTextPair() { }

        public KeyTextPair(T id, string text)
        {
            Id = id;
            Text = text;
        }
    }
}
