using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

/// <summary>
/// Provides extension methods for the Collection classes (lists, arrays).
/// </summary>
static class Extensions
{
    /// <summary>
    /// Clones an IList<T>, where T implements ICloneable.
    /// </summary>
    /// <param name="listToClone">The list to clone.</param>
    /// <returns>A clone of the given list.</returns>
    public static IList<T> Clone<T>(this IList<T> listToClone) where T : System.ICloneable
    {
        // Each element is cloned through ICloneable, and ToList means the result is a List<T>, so
        // callers can cast with "as List<T>". A null list throws from Select.
        return listToClone.Select(item => (T)item.Clone()).ToList();
    }

    /// <summary>
    /// Clones an IList<ASubmodule>.
    /// </summary>
    /// <param name="listToClone">The list to clone.</param>
    /// <returns>A clone of the given list.</returns>
    public static IList<T> Clone<T>(this IList<ASubmodule> listToClone) where T : ASubmodule
    {
        // T is given explicitly, as in Clone<Doctor>(). Each clone is cast to T, so a clone of
        // another type throws InvalidCastException. The same holds for the typed overloads below.
        return listToClone.Select(item => (T)item.Clone()).ToList();
    }

    public static IList<T> Clone<T>(this IList<AStep> listToClone) where T : AStep
    {
        return listToClone.Select(item => (T)item.Clone()).ToList();
    }

    /// <summary>
    /// Contained comparison to check if an object is the default one, using Equals to perform the comparison.
    /// Be cautious to override Equals method of each object that can be (de)serialized.
    /// </summary>
    /// <typeparam name="T">Type of the object (with Equals overrided).</typeparam>
    /// <param name="value">The object to check with default.</param>
    /// <returns>True if the object is the default object of its type, false else.</returns>
    public static bool IsDefault<T>(this T value) where T : struct
    {
        // Compares with default(T) through Equals. For example, 0.IsDefault() and
        // default(Vector3).IsDefault() are true.
        return value.Equals(default(T));
    }

    /// <summary>
    /// Clones an IList<OptionData>.
    /// </summary>
    /// <param name="listToClone">The list to clone.</param>
    /// <returns>A clone of the given list.</returns>
    public static IList<T> Clone<T>(this IList<Dropdown.OptionData> listToClone) where T : Dropdown.OptionData
    {
        // Builds new OptionData objects, but the text and image references are shared with the
        // source.
        return listToClone.Select(item => (T)new Dropdown.OptionData(item.text,item.image)).ToList();
    }

    public static IList<T> Clone<T>(this IList<APackage> listToClone) where T : APackage
    {
        return listToClone.Select(item => (T)item.Clone()).ToList();
    }

    /// <summary>
    /// Clones an IList<AModule>.
    /// </summary>
    /// <param name="listToClone">The list to clone.</param>
    /// <returns>A clone of the given list.</returns>
    public static IList<T> Clone<T>(this IList<AModule> listToClone) where T : AModule
    {
        return listToClone.Select(item => (T)item.Clone()).ToList();
    }

    /// <summary>
    /// Clones an IList<Doctor>.
    /// </summary>
    /// <param name="listToClone">The list to clone.</param>
    /// <returns>A clone of the given list.</returns>
    public static IList<T> Clone<T>(this IList<Doctor> listToClone) where T : Doctor
    {
        // Doctor.Clone keeps each Id, so the cloned list compares equal item by item.
        return listToClone.Select(item => (T)item.Clone()).ToList();
    }

    /// <summary>
    /// Clones an IList<Practionner>.
    /// </summary>
    /// <param name="listToClone">The list to clone.</param>
    /// <returns>A clone of the given list.</returns>
    public static IList<T> Clone<T>(this IList<Practionner> listToClone) where T : Practionner
    {
        return listToClone.Select(item => (T)item.Clone()).ToList();
    }

    /// <summary>
    /// Clones an IList<Patient>.
    /// </summary>
    /// <param name="listToClone">The list to clone.</param>
    /// <returns>A clone of the given list.</returns>
    public static IList<T> Clone<T>(this IList<Patient> listToClone) where T : Patient
    {
        return listToClone.Select(item => (T)item.Clone()).ToList();
    }

    /// <summary>
    /// Clones an IList<Session>.
    /// </summary>
    /// <param name="listToClone">The list to clone.</param>
    /// <returns>A clone of the given list.</returns>
    public static IList<T> Clone<T>(this IList<Session> listToClone) where T : Session
    {
        return listToClone.Select(item => (T)item.Clone()).ToList();
    }
}
