/*
 * Class-level attribute that carries an optional category; at most one per class.
 */
using System;

namespace Telmevio.Configuration
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class ConfigurationAttribute : Attribute
    {
        public string Category { get; set; }
    }
}
