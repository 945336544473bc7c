/*
 * Abstract reader for parsed structured data. A subclass sets a base path, then resolves objects
 * by name or by array index and returns their sizes and string values. The objects it returns are
 * opaque and only mean something to the same subclass.
 */
namespace ChartAndGraph
{
    public abstract class ChartParser
    {
        public abstract bool SetPathRelativeTo(string pathObject);
        public abstract object GetObject(string name);
        public abstract object GetChildObject(object obj, string name);
        public abstract string GetChildObjectValue(object obj, string name);
        public abstract string GetItem(object arr, int item);
        public abstract object GetItemObject(object arr, int item);
        public abstract int GetArraySize(object arr);
        public abstract string ObjectValue(object obj);
    }
}
