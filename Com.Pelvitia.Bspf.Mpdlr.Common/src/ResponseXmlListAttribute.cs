/*
 * Marks a property with an XML tag name; same shape as ResponseXmlAttribute, but a distinct type.
 */
namespace Com.Pelvitia.Bspf.Mpdlr.Common
{
    using System;

    /// <summary>
    /// Only properties can carry this attribute, once each.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ResponseXmlListAttribute : Attribute
    {
        /// <summary>XMLタグの名称</summary>
        public readonly string Name;

        /// <summary>コンストラクタ</summary>
        /// <param name="name">XMLタグの名称</param>
        public ResponseXmlListAttribute(string name)
        {
            this.Name = name;
        }
    }
}
