/*
 * Builds the table of IP cores and their bus addresses used to reach hardware, and turns core-name
 * patterns into driver routing parameters. One shared NodeList holds two sources. FileList is
 * parsed from an XML file by ReadFromXml. CoreList is set by InitFromBuffer from a
 * gzip-compressed, word-swapped image read from the device. Parsing XML also fills the firmware
 * version, the DSP scheduler block list, the output-buffer JSON text and the interrupt channel
 * numbers. GetNode merges matches from both lists, preferring device entries over same-named file
 * entries, and turns each into a NodeParam whose read and write bar types depend on the bus name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text.RegularExpressions;
using System.Xml;
using DALVIRA.Abstraction;
using DALVIRA.HWManagers.Common;
using NLog;

namespace DALVIRA.HWManagers.XDMAManager.DriverUtils
{
    /// <summary>
    /// Node abstraction, which manages which drviers will be called
    /// </summary>
    public struct NodeParam
    {
        /// <summary>
        /// driver type for reading
        /// </summary>
        public XdmaDriverWrapperDataTypes.BarType _barRead;

        /// <summary>
        /// driver type for writing
        /// </summary>
        public XdmaDriverWrapperDataTypes.BarType _barWrite;

        /// <summary>
        /// offset for the node on the pcie bus
        /// </summary>
        public UInt64 _offset;

        public string _coreName;

        public NodeParam(XdmaDriverWrapperDataTypes.BarType barRead, XdmaDriverWrapperDataTypes.BarType barWrite, UInt64 offset, string coreName)
        {
            this._barRead = barRead;
            this._barWrite = barWrite;
            this._offset = offset;
            this._coreName = coreName;
        }
    }

    /// <summary>
    /// One core of the node map: its bus, its name and its address on that bus.
    /// </summary>
    public class IPCore
    {
        public string Bus;
        public string Name;
        public UInt64 Address;
    }

    /// <summary>
    /// The firmware version attributes of the node map.
    /// </summary>
    public struct PcieDeviceVersion
    {
        /// <summary>
        /// Filled by FillConfig from the attributes of the first child of the firmware element; any
        /// attribute the element lacks stays null.
        /// </summary>
        public string Vivado, Host, Time, Date, sw, hw;
    }

    /// <summary>
    /// ключ поиска, словоря для соответствия баров
    /// </summary>
    public struct NodeKey : IComparable<NodeKey>
    {
        public XdmaDriverWrapperDataTypes.BarType _barType;
        public string _nodeType;
        public XdmaDriverWrapperDataTypes.OperationType _operationType;

        public NodeKey(XdmaDriverWrapperDataTypes.BarType barType, string nodeType, XdmaDriverWrapperDataTypes.OperationType operationType)
        {
            this._barType = barType;
            this._nodeType = nodeType;
            this._operationType = operationType;
        }

        /// <summary>
        /// Combines the three field differences into one number: the operation-type difference is
        /// scaled by 64 * 32 = 2048, the node-type comparison by 32, and the bar difference is
        /// added last. For example, equal operation and node types with bar values 3 and 1 give 2.
        /// This order (operation, node, bar) differs from NodeComparer, which compares the bar
        /// first.
        /// </summary>
        public int CompareTo(NodeKey other) {
            return (_operationType - other._operationType) * 64 * 32 +
                   _nodeType.CompareTo(other._nodeType) * 32 +
                   (_barType - other._barType); }
    }

    /// <summary>
    /// класс для хранения соответствий
    /// </summary>
    class NodeComparer : IComparer<NodeKey>
    {
        /// <summary>
        /// Orders keys by bar type, then by node-type string through String.Compare, then by
        /// operation type, returning the first non-zero difference.
        /// </summary>
        public int Compare(NodeKey nodeKey1, NodeKey nodeKey2)
        {
            int resultBar = nodeKey1._barType - nodeKey2._barType;
            if (resultBar == 0)
            {
                int resultNode = String.Compare(nodeKey1._nodeType, nodeKey2._nodeType);
                if (resultNode == 0) return nodeKey1._operationType - nodeKey2._operationType;
                else return resultNode;
            }
            else
                return resultBar;
        }
    }


    /// <summary>
    /// Class is used to contain and manages list of files with nodes
    /// </summary>
    public class NodeList: IArtifact
    {

        /// <summary>
        /// Single shared instance created when the type loads; the constructor is private, so every
        /// caller goes through CurrentReader and sees the same lists and settings.
        /// </summary>
        private static NodeList m_Reader = new NodeList();
        private PcieDeviceVersion m_DevVersion;
        public event EventHandler OnArtifactEvent;

        public PcieDeviceVersion DevVersion
        {
            get => m_DevVersion;
        }
        public static NodeList CurrentReader
        {
            get =>  m_Reader;
        }

        private NLog.Logger Log { get; }
        
        public class IntcXmlStruct
        {
            public int OBChannel;
            public int ATChannel;
            public int HOSTChannel;
        }
        
        /// <summary>
        /// List of all nodes in files
        /// </summary>
        public List<IPCore> FileList { get; private set; }

        /// <summary>
        /// List of all nodes in the device
        /// </summary>
        public List<IPCore> CoreList { get; private set; }

        /// <summary>
        /// One entry per hwschedulerblock element parsed by FillDSP; entries are appended on every
        /// parse and nothing in this class clears the list.
        /// </summary>
        public List<(string CoreName, int BlockID, int intr_axi_sw_dest, int BitIntrMask, int BitTimeDelay)> DSPCoresInfo { [MethodMark] get; private set; } 

        /// <summary>
        /// Interrupt channel numbers set by FillIntc from an intcconfig section; each stays 0 until
        /// a matching entry is parsed.
        /// </summary>
        public int OBChannel { [MethodMark] get; private set; }
        public int ATChannel { [MethodMark] get; private set; }
        public int HOSTChannel { [MethodMark] get; private set; }
        public string OBjson { [MethodMark] get; private set; }


        public string Type => "xdma";

        public string ID => "nodelist";

        public string Parameter => "";

        private NodeList()
        {
            
            Log = LogManager.GetCurrentClassLogger();
            Log.Trace("Starting base address reader");
            FileList = new List<IPCore>();
            CoreList = new List<IPCore>();
            DSPCoresInfo = new List<(string CoreName, int BlockID, int intr_axi_sw_dest, int BitIntrMask, int BitTimeDelay)>();
        }

        /// <summary>
        /// Replaces FileList with the cores parsed from the given file. A missing file logs a
        /// warning and leaves FileList empty. Any other exception from loading or parsing, such as
        /// malformed XML, reaches the caller and leaves FileList unchanged.
        /// </summary>
        public void ReadFromXml(string _XMLPath = "registers.xml")
        {
            
            Log.Info("Obtaining base addresses from {0} ...", _XMLPath);
            List<IPCore> parsedXml;
            XmlDocument xml = new XmlDocument();
            // With no resolver, Load does not fetch external DTDs or entities that the document
            // references.
            xml.XmlResolver = null;

            try
            {
                xml.Load(_XMLPath);

                parsedXml = ReadXML(xml);
            }
            catch(FileNotFoundException fnfe)
            {
                const UInt64 MC_CONF_OFFSET = 0x05010000;
                Log.Warn(fnfe, "WARNING: Can't find {0}. Set conf_ram address to {1:X}", _XMLPath, MC_CONF_OFFSET);
                parsedXml = new List<IPCore>();
            }
            FileList = parsedXml;
        }

        /// <summary>
        /// Reverses the byte order inside each 4-byte word in place, so 01 02 03 04 becomes 04 03
        /// 02 01; a trailing group of 1 to 3 bytes is left as it is.
        /// </summary>
        private void ChangeEndian32(byte[] inBuffer)
        {
            if (inBuffer.Length % 4 != 0)
            {
                Log.Warn("inBuffer is not divisible by 4. Last {0} bytes ae ignored", inBuffer.Length % 4);
            }
            for (int i = 0; i < inBuffer.Length / 4; i++)
            {
                byte temp;
                temp = inBuffer[i * 4];
                inBuffer[i * 4] = inBuffer[i * 4 + 3];
                inBuffer[i * 4 + 3] = temp;
                temp = inBuffer[i * 4 + 1];
                inBuffer[i * 4 + 1] = inBuffer[i * 4 + 2];
                inBuffer[i * 4 + 2] = temp;
            }
        }

        public void InitFromBuffer(byte[] compressedBuffer)
        {
            List<IPCore> out_list = null;
            

            // A first word of four zero bytes is treated as no image on the device. The buffer
            // must hold at least four bytes, or this check throws IndexOutOfRangeException.
            if (((compressedBuffer[0] == 0) && (compressedBuffer[1] == 0) && (compressedBuffer[2] == 0) &&
                    (compressedBuffer[3] == 0)))
            {
                Log.Error("Can't find address from fpga. Use configuration from current.xml.");
                out_list = new List<IPCore>();
            }
            else {
                // The swap runs on the caller's array before decompression, so the gzip stream is
                // read from the swapped bytes and the caller's buffer is changed.
                ChangeEndian32(compressedBuffer);


                Log.Info("Obtaining base addresses from device...");
                
                // leaveOpen is true, so disposing the gzip stream would not close the
                // MemoryStream. Decompression happens lazily inside CopyTo, which is where a
                // corrupt stream throws.
                GZipStream uncompressed_stream = new(new MemoryStream(compressedBuffer), CompressionMode.Decompress, true);



                XmlDocument xml = new XmlDocument();
                xml.XmlResolver = null;
                MemoryStream sourceStream = new MemoryStream();

                try
                {
                    // Any decompression error makes out_list non-null, which skips the XML step
                    // below.
                    uncompressed_stream.CopyTo(sourceStream);
                }
                catch (Exception e)
                {
                    Log.Error(e, "Firmware is corrupted. Using current.xml");
                    out_list = new List<IPCore>();
                }


                if (out_list == null)
                {

                    try
                    {

                        // CopyTo leaves the position at the end; without rewinding, Load would see
                        // no content.
                        sourceStream.Seek(0, SeekOrigin.Begin);
                        xml.Load(sourceStream);
                        // Writes the decoded document to fpgaxml.xml in the current working
                        // directory, overwriting any earlier copy.
                        xml.Save("fpgaxml.xml");

                        // If the document has no /FPGAConfig/firmware/version node, Item(0)
                        // returns null and the attribute loop throws, which ends in the catch
                        // below just like a malformed document.
                        var version = xml.SelectNodes("/FPGAConfig/firmware/version").Item(0);

                        Log.Info("FPGA Info:");

                        foreach (XmlAttribute attr in version.Attributes)
                        {
                            Log.Info(attr.Name + " = " + attr.Value);
                        }


                    }
                    catch (Exception ex)
                    {
                        // The reader is created before the rewind but reads only after it, so the
                        // whole decompressed text is logged at Trace level. This path sets
                        // CoreList to an empty list and returns early.
                        StreamReader reader = new StreamReader(sourceStream);
                        Log.Error(ex, "Exception during loading XML from device");

                        sourceStream.Seek(0, SeekOrigin.Begin);
                        String unzipped = reader.ReadToEnd();
                        Log.Trace("Unzipped string is: {0}", unzipped);

                        CoreList = new List<IPCore>();
                        return;
                    }

                    out_list = new List<IPCore>();
                }
                
            }
            CoreList = out_list;
        }

        /// <summary>
        /// Maps bus names case-insensitively: m_axi reads through C2H_0 and writes through H2C_0,
        /// while m_axi_lite uses USER for both. Any other bus logs an error and yields null, which
        /// GetNode skips. Every case assigns all four fields, which the compiler requires before
        /// the uninitialised struct is returned.
        /// </summary>
        private NodeParam? NodeFromCore(string bus, IPCore core)
        {
            NodeParam param;
            switch (bus.ToLower())
            {
                case "m_axi":
                    param._barRead = XdmaDriverWrapperDataTypes.BarType.C2H_0;
                    param._barWrite = XdmaDriverWrapperDataTypes.BarType.H2C_0;
                    param._offset = core.Address;
                    param._coreName = core.Name;
                    break;
                case "m_axi_lite":
                    param._barRead = XdmaDriverWrapperDataTypes.BarType.USER;
                    param._barWrite = XdmaDriverWrapperDataTypes.BarType.USER;
                    param._offset = core.Address;
                    param._coreName = core.Name;
                    break;
                default:
                    Log.Error("Unsupported bus {0}", bus);
                    return null;
            }
            return param;
        }

        /// <summary>
        /// Searches in its lists cores by bus and regex
        /// </summary>
        /// <param name="bus">axi stream bus of the core</param>
        /// <param name="coreRegex">regular expression for core names</param>
        /// <returns></returns>
        public NodeParam[] GetNode(string bus, string coreRegex)
        {
            

            List<NodeParam> result = new List<NodeParam>();
            // Turns a glob-style name into a regex: the pattern is lowercased, each * becomes
            // [a-zA-Z0-9_/]* and $ anchors the end. The start is not anchored, and other regex
            // characters keep their meaning. For example, *output_buffer* becomes
            // [a-zA-Z0-9_/]*output_buffer[a-zA-Z0-9_/]*$, which matches top/output_buffer_0.
            Regex regex = new Regex(coreRegex.ToLower().Replace("*", "[a-zA-Z0-9_/]*") + "$");


            NodeParam? param;
            // FindAll returns new lists, so removing entries from fils below does not touch
            // FileList. Bus names compare case-insensitively, and core names are lowercased before
            // matching.
            List<IPCore> fils = FileList.FindAll(core => String.Compare(core.Bus, bus, true) == 0 && regex.IsMatch(core.Name.ToLower()));
            List<IPCore> device = CoreList.FindAll((core => String.Compare(core.Bus, bus, true) == 0 && regex.IsMatch(core.Name.ToLower())));




            if ((device.Count == 0) && (fils.Count ==0)) {
                Log.Warn("Core {0} isn't found on bus {1}", coreRegex, bus);
            }
            else
            {
                foreach (var core in device)
                {
                    // A file entry with exactly the same name (case-sensitive) as a device entry
                    // is dropped, so each core appears once and the device address wins.
                    IPCore hw = fils.Find((tmpCore => tmpCore.Name == core.Name));
                    if (hw != null) fils.Remove(hw);

                    param = NodeFromCore(bus, core);
                    if (param.HasValue)
                    {
                        result.Add(param.Value);
                        Log.Info("Core {0} is found on bus {1} in buffer by {2} regex", core.Name, bus, coreRegex);
                    }
                }

                // Cores found only in the file are appended after all device cores, so device
                // matches come first in the result; when neither list matches, an empty array is
                // returned.
                if (fils.Count != 0)
                {
                    Log.Warn("There are {0} cores found only in file", fils.Count);
                    foreach (IPCore core in fils)
                    {
                        param = NodeFromCore(bus, core);
                        if (param.HasValue)
                        {
                            result.Add(param.Value);
                            Log.Info("Core {0} is found on bus {1} in file by {2} regex", core.Name, bus, coreRegex);
                        }
                    }
                }
            }

            return result.ToArray();
        }
        void FillConfig(XmlNode _Config)
        {
            foreach (XmlNode childNode in _Config.ChildNodes)
            {
                if (childNode.Name.ToLower() == "firmware")
                {

                    // Reads the attributes of the first child of the first firmware element only,
                    // and ignores unknown attribute names; a firmware element with no children
                    // makes Item(0) null and throws.
                    foreach (XmlAttribute atrib in childNode.ChildNodes.Item(0).Attributes)
                    {
                        switch (atrib.Name.ToLower())
                        {
                            case "vivado":
                                m_DevVersion.Vivado = atrib.Value;
                                break;
                            case "host":
                                m_DevVersion.Host = atrib.Value;
                                break;
                            case "time":
                                m_DevVersion.Time = atrib.Value;
                                break;
                            case "date":
                                m_DevVersion.Date = atrib.Value;
                                break;
                            case "sw":
                                m_DevVersion.sw = atrib.Value;
                                break;
                            case "hw":
                                m_DevVersion.hw = atrib.Value;
                                break;
                        }
                    }
                    return;
                }
            }
        }

        void FillDSP(XmlNode _Config)
        {
            foreach (XmlNode childNode in _Config.ChildNodes)
            {
                if (childNode.Name.ToLower() == "hwschedulerblock")
                {
                    // Attribute names are looked up case-sensitively, and a missing attribute or a
                    // non-numeric value throws out of ReadXML. Element names compare
                    // case-insensitively, and a later obstructure element overwrites OBjson.
                    DSPCoresInfo.Add((childNode.Attributes["Name"].Value,     int.Parse(childNode.Attributes["Id"].Value),
                            int.Parse(childNode.Attributes["AXI_SW_Dest"].Value), int.Parse(childNode.Attributes["EventMaskBit"].Value),
                            int.Parse(childNode.Attributes["TimeDelayBit"].Value)));
                } else if (childNode.Name.ToLower() == "obstructure")
                {
                    OBjson = childNode.InnerText;
                }
                
            }
        }
        
        void FillIntc(XmlNode _Config)
        {
            foreach (XmlNode childNode in _Config.ChildNodes)
            {
                // Checks run in the order output_buffer, host, at_conf on the lowercased Name, so
                // a name containing both output_buffer and host sets only OBChannel. A child with
                // no Name attribute, or with a non-numeric ID, throws.
                if (childNode.Attributes["Name"].Value.ToLower().Contains("output_buffer")) 
                    OBChannel = Int32.Parse(childNode.Attributes["ID"].Value);
                else if (childNode.Attributes["Name"].Value.ToLower().Contains("host"))
                    HOSTChannel = Int32.Parse(childNode.Attributes["ID"].Value);
                else if (childNode.Attributes["Name"].Value.ToLower().Contains("at_conf"))
                    ATChannel = Int32.Parse(childNode.Attributes["ID"].Value);
                else
                    Log.Error("Unexpected XML content: " + _Config.Name + "->" + childNode.Name + "->" + childNode.Attributes["Name"].Value);
                
            }
        }


        List<IPCore> ReadXML(XmlDocument _Doc)
        {
            List<IPCore> retval = new List<IPCore>();
            XmlNode _Adresses;
            bool flag = false;
            // Takes the root element of the document.
            _Adresses = _Doc.DocumentElement;
            // Accepts two layouts. In one, a root named BaseAddresses holds the entries directly.
            // In the other, any other root has fpgaconfig, baseaddresses, dspconfig and intcconfig
            // children. In the second layout, the last baseaddresses child is used; with none, the
            // result is empty even though the other sections are still applied.
            if (_Adresses.Name.ToLower() != "baseaddresses")
            {
                foreach (XmlNode childNode in _Adresses.ChildNodes)
                {
                    if (childNode.Name.ToLower() == "fpgaconfig")
                    {
                            FillConfig(childNode);
                    } else if (childNode.Name.ToLower() == "baseaddresses")
                    {
                        flag = true;
                        _Adresses = childNode;
                    } else if (childNode.Name.ToLower() == "dspconfig")
                    {
                        FillDSP(childNode);
                    } 
                    else if (childNode.Name.ToLower() == "intcconfig")
                    {
                        FillIntc(childNode);
                    }
                    else
                    {
                        Log.Warn("Unsupported node {0} in source", childNode.Name);
                    }
                    
                }
            }
            else
            {
                flag = true;
            }
            if (flag)
            {
                
            
                IPCore elem;
                foreach (XmlNode childNode in _Adresses.ChildNodes)
                {
                    if (childNode.Name.ToLower() != "baseaddress")
                    {
                        Log.Warn("Unsupported node {0} in source", childNode.Name);
                    } else
                    {
                        elem = new IPCore();
                        try
                        {
                            elem.Bus = childNode.Attributes["Bus"].Value;
                            elem.Name = childNode.Attributes["IPCore"].Value;
                            // Remove(0, 2) drops the first two characters, such as a 0x prefix,
                            // before parsing as hex, so 0x1000 yields 4096; any failure skips only
                            // this entry.
                            elem.Address = Convert.ToUInt64(childNode.Attributes["Address"].Value.Remove(0, 2), 16);
                        }
                        catch (Exception e)
                        {
                            Log.Warn(e, "Error reading node {0}", childNode.InnerText);
                            Log.Trace(e.Message);
                            continue;
                        }

                        retval.Add(elem);
                    }
                }
            }
            return retval;
        }
    }
}
