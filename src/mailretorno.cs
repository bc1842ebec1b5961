/*
 * Wraps a single string result value and carries no behavior of its own.
 */
namespace DaltaTro
{
    public class mailretorno
    {
        public string result { get; set; }
    }
}
