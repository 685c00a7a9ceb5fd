/*
 * Stores a scanner project (its name, request and repeat settings, a read-only flag and a task
 * list) as an XML file and reads it back. Save passes errors on to its caller, while Load falls
 * back to a fresh default project instead of throwing.
 */
using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace RubiconScannerCtrl
{
    [XmlRoot("Project")]
    public class ScannerProject
    {
        /// <summary>
        /// XmlSerializer runs this constructor before it fills fields, so values missing from the
        /// XML keep these defaults.
        /// </summary>
        public ScannerProject()
        {
            // Created here so Add works on a new project without a null check.
            Tasks = new List<ScannerTask>();
            ProjectName = "Проект сбора информации";
            RequestInterval = 5;
            RepeatCount = 1;
            RepeatInterval = 0;
        }

        public string ProjectName;
        public int RequestInterval;
        public bool RepeatEnabled;
        public int RepeatCount;
        public int RepeatInterval;
        public bool ReadOnly;

        [XmlArray("Tasks")]
        public List<ScannerTask> Tasks;

        public void Add(ScannerTask Task)
        {
            Tasks.Add(Task);
        }     

        public void Save(string filename)
        {
            try
            {
                // StreamWriter overwrites any existing file at this path.
                TextWriter writer = new StreamWriter(filename);
                XmlSerializer serializer;
                serializer = new XmlSerializer(typeof(ScannerProject));
                serializer.Serialize(writer, this);
                writer.Flush();
                writer.Close();
            }
            catch
            { throw; }
        }

        public static ScannerProject Load(string filename)
        {
            ScannerProject res;

            try
            {                
                // A missing file, like an unreadable or malformed one caught below, gives default
                // settings and an empty task list.
                if (File.Exists(filename))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(ScannerProject));
                    using (StreamReader reader = new StreamReader(filename))
                    {
                        res = (ScannerProject)serializer.Deserialize(reader);
                    }
                }
                else 
                    res = new ScannerProject();
            }
            catch 
            { 
                res = new ScannerProject(); 
            }

            return res;
        }
    }
}
