/*
 * Recognises TestComplete project and project suite files and launches TestComplete on them. A
 * file counts as a project when it cannot be loaded as XML, which is taken as version 3. It also
 * counts when its root options node carries one of two known signatures and a version whose first
 * character is a digit from 4 to 9. RunTestComplete repeats that check, reads the install folder
 * for the detected version from the registry, and starts the executable with the project path and
 * run-and-exit switches. It returns the process for the caller to wait on.
 */
using System;
using System.Diagnostics;
using System.Xml;
using System.IO;
using Microsoft.Win32;

namespace AQtime.VSI.Tests
{
    public class TestCompleteConnector
    {
        // signature for dpj and dsj files
        private static string TestCompleteProjectSuiteSignature = "{24B6FA0B-0143-461A-9758-AEB9E9A9428B}";

        // signature for pjs file
        private static string TestCompleteProjectSignature = "{362A8EE5-675E-43A9-869D-06ECE80B0CB4}";


        /// for internal use
        private static string GetOptionsPropValue(XmlNode Node, string propName)
        {
            // Searches direct children named prp (any case) for one whose name attribute matches
            // propName, ignoring case, and returns its value attribute; a null node or no match
            // gives an empty string.
            if (Node == null)
                return "";

            XmlNodeList childNodeList = Node.ChildNodes;

            foreach (XmlNode subNode in childNodeList)
            {
                if (string.Compare(subNode.Name, "prp", true) == 0)
                {
                    XmlAttributeCollection attributeCollection = subNode.Attributes;
                    XmlNode attributeNode = attributeCollection.GetNamedItem("name");
                    if (string.Compare(attributeNode.InnerText, propName, true) == 0)
                    {
                        attributeNode = attributeCollection.GetNamedItem("value");
                        return attributeNode.InnerText;
                    }
                }
            }
            return "";
        }

        /// for internal use
        private static bool IsOptionNodeName(XmlNode Node, string Name)
        {
            // Case-insensitive; a null node has an empty name.
            return (string.Compare(GetOptionNodeName(Node), Name, true) == 0);
        }

        /// for internal use
        private static string GetOptionNodeName(XmlNode Node)
        {
            string Name = "";

            if (Node != null)
            {
                XmlAttributeCollection attributeCollection = Node.Attributes;
                XmlNode attributeNode = attributeCollection.GetNamedItem("name");
                if (attributeNode != null)
                    Name = attributeNode.InnerText;
            }
            return Name;
        }

        /// for internal use
        private static bool IsProjectOptionsFile(XmlDocument doc, string Signature, ref int Version)
        {
            // Expected layout: a root element named nodes whose first child has the name attribute
            // root and holds prp children for signature and version.
            XmlNode rootNode = doc.DocumentElement;
            if (rootNode == null)
                return false;

            if (string.Compare("nodes", rootNode.Name, true) != 0)
                return false;

            rootNode = rootNode.FirstChild;

            if (IsOptionNodeName(rootNode, "root") == false)
                return false;

            string signature = GetOptionsPropValue(rootNode, "signature");
            if (string.Compare(signature, Signature, true) != 0)
                return false;

            string version = GetOptionsPropValue(rootNode, "version");
            if (version.Length == 0)
                return false;

            bool fl;
            try
            {
                // Only the first character of the version counts, e.g. "7.10" yields 7; a
                // non-digit makes Parse throw, which counts as no match, and Version is set even
                // when out of range.
                Version = int.Parse(version[0].ToString());
                fl = (Version >= 4 && Version <= 9);
            }
            catch
            {
                fl = false;
            }

            return fl;
        }

        /// validates TestComplete project by specified path
        public static bool CheckTestCompleteProject(string ProjectFileName, ref int TestCompleteVersion)
        {
            if (!File.Exists(ProjectFileName))
                return false;

            XmlDocument doc = new XmlDocument();
            
            try
            {
                doc.Load(ProjectFileName);
            }
            catch
            {
                // Any load failure, including a file that is not XML at all, is accepted as a
                // version 3 project.
                TestCompleteVersion = 3; // v <= 3
                return true;
            }
            
        
            // The suite signature is tried first, then the project signature; either attempt may
            // write TestCompleteVersion.
            if (IsProjectOptionsFile(doc, TestCompleteProjectSuiteSignature, ref TestCompleteVersion)) //v >= 4
                return true;
            
            if (IsProjectOptionsFile(doc, TestCompleteProjectSignature, ref TestCompleteVersion)) // v >= 7
                return true;
               
            return false;
            
        }

        /// starts TestComplete
        public static Process RunTestComplete(string ProjectFileName)
        {
            int TestCompleteVersion = 0;
            if (!CheckTestCompleteProject(ProjectFileName, ref TestCompleteVersion))
                throw new ApplicationException(string.Format("File {0} isn`t TestComplete project", ProjectFileName));

            string RegKey, RegKeyArgs, RootDir, BinaryPath;

            // Versions 3 to 5 read the install folder from RootDir, 6 to 9 from Product Path;
            // version 3 uses its own switches, and any other version throws.
            switch (TestCompleteVersion)
            {
                case 3: // 3.х
                    RegKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\FensaRex\TestComplete\3.0\Setup";
                    RegKeyArgs = "/ns /RunAndExit /SilentMode";
                    RootDir = Registry.GetValue(RegKey, "RootDir", null) as string;
                    break;
                case 4: // 4.х
                    RegKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\FensaRex\Test Complete\4.0\Setup";
                    RegKeyArgs = "/ns /Run /Exit /SilentMode";
                    RootDir = Registry.GetValue(RegKey, "RootDir", null) as string;
                    break;
                case 5: // 5.x
                    RegKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\FensaRex\Test Complete\5.0\Setup";
                    RegKeyArgs = "/ns /Run /Exit /SilentMode";
                    RootDir = Registry.GetValue(RegKey, "RootDir", null) as string;
                    break;             
                case 6: // 6.x
                    RegKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\FensaRex\Test Complete\6.0\Setup";
                    RegKeyArgs = "/ns /Run /Exit /SilentMode";
                    RootDir = Registry.GetValue(RegKey, "Product Path", null) as string;
                    break;
                case 7: // 7.x
                    RegKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\FensaRex\Test Complete\7.0\Setup";
                    RegKeyArgs = "/ns /Run /Exit /SilentMode";
                    RootDir = Registry.GetValue(RegKey, "Product Path", null) as string;
                    break;
                case 8: // 8.x
                    RegKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\FensaRex\Test Complete\8.0\Setup";
                    RegKeyArgs = "/ns /Run /Exit /SilentMode";
                    RootDir = Registry.GetValue(RegKey, "Product Path", null) as string;
                    break;
                 case 9: // 9.х
                    RegKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\RalneRex\TestComplete\9.0\Setup";
                    RegKeyArgs = "/ns /Run /Exit /SilentMode";
                    RootDir = Registry.GetValue(RegKey, "Product Path", null) as string;
                    break;
                default:
                    throw new ApplicationException("Invalid TestComplete version");
            }



            // Registry.GetValue returns the null default when the key or value is absent, which is
            // read as not installed.
            if (RootDir == null)
                throw new ApplicationException("TestComplete isn`t installed");

            // Version 3 keeps the executable directly in the install folder, later versions in its
            // bin subfolder.
            if (3 == TestCompleteVersion)
                BinaryPath = RootDir + @"\TestComplete.exe";
            else
                BinaryPath = RootDir + @"\bin" + @"\TestComplete.exe";

            // Quotes the project path so spaces survive, then appends the switches.
            RegKeyArgs = string.Format("\"{0}\" {1}", ProjectFileName, RegKeyArgs);
            // The caller owns the returned process; Run disposes it with using after waiting.
            return Process.Start(BinaryPath, RegKeyArgs);
        }
    }
}
