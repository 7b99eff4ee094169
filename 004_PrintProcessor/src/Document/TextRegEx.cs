/*
 * Wraps one case-insensitive regex read from an XML element's text. The element can also carry an
 * optional named group and a max-dist value. Match runs the regex and keeps the result, and
 * GetMatch then returns either the named group or the whole match.
 */
using System;
using System.Text.RegularExpressions;
using System.Xml;
using Commons;

namespace PrintProcessor.Document
{
    internal class TextRegEx
    {
        public Regex m_RegEx;
        /// <summary>
        /// Keeps -1 unless the XML has a max-dist attribute; when that attribute is present, 0 is
        /// the default passed in.
        /// </summary>
        public float m_MaxDist = -1;

        private Match m_Match;
        private String m_GroupName;

        public bool Match(string text)
        {
            m_Match = m_RegEx.Match(text);
            return m_Match != null && m_Match.Success;
        }

        /// <summary>
        /// Depends on a prior Match call, since it reads the stored m_Match. For a named group that
        /// did not take part in the match, the result is an empty string.
        /// </summary>
        public String GetMatch()
        {
            if (!String.IsNullOrWhiteSpace(m_GroupName))
            {
                return m_Match.Groups[m_GroupName].ToString();
            }
            return m_Match.ToString();
        }

        public void Deserialize(XmlElement element)
        {
            m_RegEx = new Regex(element.InnerText, RegexOptions.IgnoreCase);

            if (element.HasAttribute("group"))
            {
                m_GroupName = element.GetAttribute("group");
            }

            if (element.HasAttribute("max-dist"))
            {
                m_MaxDist = XmlUtils.GetAttributeValue<float>(element, "max-dist", 0);
            }
        }

        /// <summary>
        /// Writes the pattern and the group but not max-dist, so a round trip drops that attribute.
        /// </summary>
        public void Serialize(XmlElement element)
        {
            element.InnerText = m_RegEx.ToString();

            if (!String.IsNullOrWhiteSpace(m_GroupName))
            {
                element.SetAttribute("group", m_GroupName);
            }
        }
    }
}
