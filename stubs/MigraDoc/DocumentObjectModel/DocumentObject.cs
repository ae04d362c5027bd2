// Stand-in for MigraDoc's document model, written on PDFsharp 6.2.4; it is not the real MigraDoc library.

using System.Collections;
using System.Reflection;

namespace MigraDoc.DocumentObjectModel
{
    /// <summary>
    /// Base of every document object: "is this value set" query and deep copy.
    /// </summary>
    public abstract class DocumentObject
    {
        /// <summary>
        /// True when the property with this name holds no value. A name that is not a property of
        /// this object counts as not set.
        /// </summary>
        public bool IsNull(string name)
        {
            var property = name == null ? null : GetType().GetProperty(name);
            if (property == null)
                return true;
            var value = property.GetValue(this, null);
            if (value is Unit unit)
                return unit.IsEmpty;
            if (value is Color color)
                return color.IsEmpty;
            return value == null;
        }

        /// <summary>
        /// Does nothing: the stand-in keeps no parent links, as nothing reads them.
        /// </summary>
        protected void SetParent(DocumentObject value)
        {
        }

        /// <summary>
        /// Copies this object with every child document object, also those held in lists and in
        /// the fields of derived classes; other values are shared with the original.
        /// </summary>
        internal DocumentObject DeepCopy()
        {
            var copy = (DocumentObject)MemberwiseClone();
            for (var type = GetType(); type != typeof(DocumentObject); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var value = field.GetValue(this);
                    if (value is DocumentObject child)
                    {
                        field.SetValue(copy, child.DeepCopy());
                    }
                    else if (value is IList list && !(value is System.Array))
                    {
                        var listCopy = (IList)System.Activator.CreateInstance(value.GetType());
                        foreach (var item in list)
                            listCopy.Add(item is DocumentObject itemObject ? itemObject.DeepCopy() : item);
                        field.SetValue(copy, listCopy);
                    }
                }
            }
            return copy;
        }
    }
}
