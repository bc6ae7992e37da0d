/*
 * Marks a property with the XML tag name it maps to in a response.
 */
namespace Com.Pelvitia.Bspf.Mpdlr.Common
{
    using System;

    [AttributeUsage(AttributeTargets.Property)]
    public class ResponseXmlAttribute : Attribute
    {
        /// <summary>XMLタグの名称</summary>
        public readonly string Name;

        /// <summary>コンストラクタ</summary>
        /// <param name="name">XMLタグの名称</param>
        public ResponseXmlAttribute(string name)
        {
            // Name is readonly, so the tag is fixed once set here.
            this.Name = name;
        }
    }
}
