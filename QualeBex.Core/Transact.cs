/*
 * Generic pair of a result value and the Info describing how the operation went; the parameterless
 * constructor leaves both at their defaults.
 */
namespace QualeBex.Core
{
    public class Transact<T>
    {
        public T Data { get; set; }
        public Info Info { get; set; }

        public Transact(T data, Info info)
        {
            Data = data;
            Info = info;
        }

        public Transact()
        {
        }
    }
}
