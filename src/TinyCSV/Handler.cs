/*
 * Callbacks for a CSV reader: Start, End, and a boolean-returning Value for each key and value.
 */
namespace TinyCSV
{
    public interface Handler
    {
        void Start();
        void End();
        bool Value(string key, string value);
    }
}
