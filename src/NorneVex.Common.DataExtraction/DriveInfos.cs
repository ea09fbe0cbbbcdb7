/*
 * Collects every InfoData element beneath a given XML element, at any depth, into Drives as
 * InfoDataReader objects in document order; since InitFromNode reads LogicName and VisibleName
 * directly, each InfoData element must carry both attributes.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace NorneVex.Common.DataExtraction
{
    public class DriveInfos
    {
        private XElement parent;

        public static DriveInfos CreateFromNode(XElement el)
        {
            DriveInfos di = new DriveInfos();

            di.Initialize(el);

            return di;
        }

        private void Initialize(XElement el)
        {
            this.parent = el;

            Drives = new List<InfoDataReader>();

            var drivesEnum = el.Descendants("InfoData");
            foreach (var drEls in drivesEnum)
            {
                var dr = InfoDataReader.InitFromNode(drEls);
                Drives.Add(dr);
            }
        }

        public List<InfoDataReader> Drives { get; private set; }
    }
}
