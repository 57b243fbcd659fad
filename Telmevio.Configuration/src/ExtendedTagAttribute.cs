using System;
using System.Collections.Generic;

namespace Telmevio.Configuration
{
  /// <summary>
  /// This attribute is an extended variant of the property tag. It holds a collection of
  /// placeholders and a set of property values for the UI editor.
  /// </summary>
  [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
  public class ExtendedTagAttribute : Attribute
  {
    /// <summary>
    /// Starts null; only the editor property values get a default.
    /// </summary>
    public List<Placeholder> Placeholders { get; set; }

    /// <summary>
    /// Initialised so the getter returns a usable empty dictionary until a setter replaces it.
    /// </summary>
    private Dictionary<string, object> _uiEditorPropertyValues =
      new Dictionary<string, object>();

    public Dictionary<string, object> UIEditorPropertyValues
    {
      get { return _uiEditorPropertyValues; }
      set { _uiEditorPropertyValues = value; }
    }
  }
}
