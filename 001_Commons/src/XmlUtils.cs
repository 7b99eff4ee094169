using System;
using System.Xml;

namespace Commons
{
    public static class XmlUtils
    {
        /// <summary>
        /// 获取元素的属性值；如果属性不存在则返回默认值
        /// </summary>
        /// <param name="elem">要读取的 XML 元素</param>
        /// <param name="name">属性的名称</param>
        /// <param name="defaultValue">如果属性不存在则返回此值</param>
        /// <returns>属性值，如果没有则返回默认值</returns>
        public static T GetAttributeValue<T>(this XmlElement elem, string name, T defaultValue = default(T)) where T : struct
        {
            if (elem.HasAttribute(name))
            {
                return ObjUtils.Cast<T>(elem.GetAttribute(name));
            }
            return defaultValue;
        }

        /// <summary>
        /// 获取叶子节点（XmlElement），如果节点不存在则返回 <c>null</c>。
        /// </summary>
        /// <param name="parent">要读取的 XML 元素</param>
        /// <param name="name">叶子节点的名称</param>
        /// <returns>读取到的叶子节点；如果节点不存在则返回 <c>null</c>。</returns>
        public static XmlElement GetFirstElement(this XmlElement parent, string name)
        {
            var elems = parent.GetElementsByTagName(name);
            if (elems == null || elems.Count <= 0)
            {
                return null;
            }
            return (XmlElement)elems[0];
        }

        /// <summary>
        /// 获取叶子节点的文本；如果节点不存在则读取目标元素的同名属性；如果都没有则返回默认值
        /// </summary>
        /// <param name="parent">要读取的 XML 元素</param>
        /// <param name="name">叶子节点的名称</param>
        /// <param name="defaultValue">
        /// 如果叶子节点不存在则返回此值；缺省为该类型的默认值。
        /// <list type="bullet">
        /// <item>
        /// <description><see cref="int"/> 类型的默认值是 0</description>
        /// </item>
        /// <item>
        /// <description><see cref="long"/> 类型的默认值是 0</description>
        /// </item>
        /// <item>
        /// <description><see cref="float"/> 类型的默认值是 0</description>
        /// </item>
        /// <item>
        /// <description><see cref="double"/> 类型的默认值是 0</description>
        /// </item>
        /// <item>
        /// <description><see cref="decimal"/> 类型的默认值是 0</description>
        /// </item>
        /// <item>
        /// <description><see cref="System.DateTime"/> 类型的默认值是 0001-01-01</description>
        /// </item>
        /// <item>
        /// <description><see cref="bool"/> 类型的默认值是 false</description>
        /// </item>
        /// </list>
        /// </param>
        /// <returns>叶子节点的文本，如果没有则返回默认值</returns>
        public static T GetElementValue<T>(this XmlElement parent, string name, T defaultValue = default(T)) where T : struct
        {
            var elem = GetFirstElement(parent, name);
            if (elem != null)
            {
                return ObjUtils.Cast<T>(elem.InnerText);
            }
            if (parent.HasAttribute(name))
            {
                return ObjUtils.Cast<T>(parent.GetAttribute(name));
            }
            return defaultValue;
        }

        /// <summary>
        /// 获取叶子节点的文本；如果节点不存在则读取目标元素的同名属性；如果都没有则返回默认值
        /// </summary>
        /// <param name="parent">要读取的 XML 元素</param>
        /// <param name="name">叶子节点的名称</param>
        /// <param name="defaultValue">
        /// 如果叶子节点不存在则返回此值；默认值为 "" (空字符串)
        /// </param>
        /// <returns>叶子节点的文本，如果没有则返回默认值</returns>
        public static string GetElementValue(this XmlElement parent, string name, string defaultValue = "")
        {
            var elem = GetFirstElement(parent, name);
            if (elem != null)
            {
                return elem.InnerText;
            }
            if (parent.HasAttribute(name))
            {
                return parent.GetAttribute(name);
            }
            return defaultValue;
        }

        /// <summary>
        /// 设置值为 <paramref name="value"/> 的叶子节点（XmlElement）；
        /// 如果 <paramref name="value"/> 为 <c>null</c>，则什么都不做；
        /// 否则创建一个叶子节点来保存该值；
        /// 然后返回刚刚添加的 XmlElement
        /// </summary>
        /// <param name="parent">要添加的 XML 元素</param>
        /// <param name="name">叶子节点的名称</param>
        /// <param name="value">要添加的值</param>
        /// <returns>如果 <paramref name="value"/> 不为 <c>null</c>，则返回刚刚添加好的 <c>XmlElement</c>；否则返回 <c>null</c></returns>
        public static XmlElement SetElementValue(this XmlElement parent, string name, string value)
        {
            XmlElement element = null;
            if (value != null)
            {
                XmlDocument doc = parent.OwnerDocument;
                element = (XmlElement)parent.AppendChild(doc.CreateElement(name));
                element.AppendChild(doc.CreateTextNode(value));
            }
            return element;
        }

    }
}
