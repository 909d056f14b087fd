using mcePhone.Utils;
using Microsoft.Win32;
using System.IO;
using System.Xml;

namespace mcePhone
{
    /// <summary>
    /// One recording of Pamela.
    /// </summary>
    public class PamCall
    {
        /// <summary>
        /// A recording that Pamela 1.x lists in the registry; m_fileName holds its full path.
        /// </summary>
        /// <param name="sRegKey">The record type, such as "recordCall".</param>
        /// <param name="index">The recording's number in that list.</param>
        public PamCall(string sRegKey, int index)
        {
            FullName = RegistryUtil.ReadFromRegistry(Registry.CurrentUser, "Software\\Pamela\\Settings\\1.0\\m_" + sRegKey + "List\\" + index, "m_fileName", "");
            FileName = Path.GetFileName(FullName);
        }

        /// <summary>
        /// A recording that Pamela 2.x lists as a SUBITEM of its recordings file.
        /// </summary>
        /// <param name="sRegKey">The record type, such as "recordCall".</param>
        /// <param name="index">The recording's number in that file.</param>
        /// <param name="node">The SUBITEM node.</param>
        public PamCall(string sRegKey, int index, XmlNode node)
        {
            XmlNode fileNode = node.SelectSingleNode("UNICODE[@name='m_fileName']");
            FileName = fileNode == null ? "" : fileNode.Attributes["value"].Value;
        }

        /// <summary>
        /// The recording's file name.
        /// </summary>
        public string FileName { get; private set; }

        /// <summary>
        /// The recording's file name with its folder.
        /// </summary>
        public string FullName { get; set; }
    }
}
