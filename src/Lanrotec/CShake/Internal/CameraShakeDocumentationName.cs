using System;

namespace Lanrotec.CShake.Internal
{
    /// <summary>
    /// Only classes and structs may carry this attribute; the name is set once by the constructor
    /// and cannot be changed afterwards.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public sealed class CameraShakeDocumentationName : Attribute
    {
        private string m_Name;
        public string name
        {
            get { return m_Name; }
        }

        /// <summary>
        /// Sets the documentation name attribute.
        /// </summary>
        /// <param name="name">Name to set.</param>
        public CameraShakeDocumentationName(string name)
        {
            m_Name = name;
        }
    }
}
