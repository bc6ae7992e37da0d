/*
 * Marks a property with the XML tag name it uses in a request, plus a settable flag for child
 * nodes.
 */
namespace Com.Pelvitia.Bspf.Mpdlr.Common
{
    using System;

    /// <summary>
    /// Only properties can carry this attribute, once each.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class RequestXmlAttribute : Attribute
    {
        /// <summary>XMLタグの名称</summary>
        public readonly string Name;

        /// <summary>子ノードを持つか</summary>
        public bool HasChild { get; set; }

        /// <summary>コンストラクタ</summary>
        /// <param name="name">XMLタグの名称</param>
        public RequestXmlAttribute(string name)
        {
            this.Name = name;
        }
    }
}
