/*
 * Reads measurement data out of experiment files and turns it into RawDataInformation and ScanInfo
 * objects. The static factories create an experiment file manager, load a file or stream into it
 * and return an instance. RetrieveScanInformation then walks every data container, unpacks it and
 * calls RetrieveRawDataInformation once per raw data node. That method reads instrument settings
 * from the FixedInformation XML, picks the final data route, and slices the route's numeric datum
 * into scan values, x-axis values and times using the Start and Length attributes of RawDataView
 * elements. The decoded datum is cached on the raw data object, so later slices reuse it. Sample
 * and description parameters are read separately from the measurement container that
 * MeasurementNode locates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using NorneVex.Common.ExperimentV5.Experiment.Data;
using System.Xml.Linq;
using System.Globalization;
using System.Diagnostics;
using System.Xml.Serialization;
using NorneVex.Common.ExperimentV5.Experiment.ScanTypes;

namespace NorneVex.Common.DataExtraction
{
    /// <summary>
    /// Instances come only from the static ExtractDataFrom... factories, because the constructor is
    /// private and the manager field is set only by those factories.
    /// </summary>
    public class DataExtraction
    {
        /// <summary>
        /// Holds the loaded file structure; every instance method reads containers through it, so
        /// it must be loaded before any of them is called.
        /// </summary>
        private IExperimentFileManager manager;
        /// <summary>
        /// The xsi:type attribute name, used throughout to filter InfoData and RawDataView elements
        /// by their declared XML Schema instance type.
        /// </summary>
        private XName XmlTypeName;

        public IExperimentFileManager ExperimentFileManager { get { return manager; } }

      
        /// <summary>
        /// Returns a new manager from the factory that is not tied to any DataExtraction instance
        /// and has no structure loaded.
        /// </summary>
        public static IExperimentFileManager CreateNewExperimentFileManager()
        {
            return ExperimentFileManagerFactory.CreateExperimentFileManager();
        }


        /// <summary>
        /// Only builds the xsi:type attribute name; the manager is left null until a factory
        /// assigns it.
        /// </summary>
        private DataExtraction()
        {
            XmlTypeName = XName.Get("type", "http://www.w3.org/2001/XMLSchema-instance");
        }

        /// <summary>
        /// Decodes the datum lazily: the first call creates a single-precision splitter, imports
        /// the raw datum and stores it in SplitDatum, and later calls slice that cached object.
        /// Because the cache is shared with RetrieveDoublesFromDatum, whichever method runs first
        /// on a raw data object decides which kind of splitter the other one gets.
        /// </summary>
        private List<float> RetrieveFloatsFromDatum(IRawData rawData, int start, int length)
        {
            if (rawData.SplitDatum == null)
            {
                rawData.SplitDatum = ResolvedResults.CreateSingle();
                rawData.SplitDatum.Import(rawData.Datum);
            }
            return rawData.SplitDatum.ExtractAsSingles(start, length);
        }


          

        /// <summary>
        /// Returns length doubles starting at index start of the decoded datum, e.g. start 100 and
        /// length 3 yields the values at positions 100, 101 and 102. The splitter is created and
        /// imported only when SplitDatum is still null, so repeated slices of one route decode the
        /// datum once.
        /// </summary>
        private List<double> RetrieveDoublesFromDatum(IRawData rawData, int start, int length)
        {
            if (rawData.SplitDatum == null)
            {
                rawData.SplitDatum = ResolvedResults.CreateDouble();
                rawData.SplitDatum.Import(rawData.Datum);
            }
            return rawData.SplitDatum.ExtractAsDoubles(start, length);
        }

        /// <summary>
        /// Overwrites the scan's Values with the double slice; all scan values in this class go
        /// through this double path.
        /// </summary>
        private void ApplyRawDataToScanInfo(IRawData rawData, ScanInfo info, int start, int length) 
        { 
            info.Values = RetrieveDoublesFromDatum(rawData, start, length);
        }

        /// <summary>
        /// Returns null when the route's scan information has no usable axes; the caller then falls
        /// back to instruction containers. Otherwise the axis metadata is filled first and the
        /// values slice is attached afterwards.
        /// </summary>
        private ScanInfo ScanInfoFromRawData(IRawData rawData, int start, int length)
        {
            ScanInfo resultInfo = ScanInfoFromRawScanInformation(rawData.ScanInformation);
           
            if (resultInfo == null)
                return null;
            
            ApplyRawDataToScanInfo(rawData, resultInfo, start, length);

            return resultInfo;
        }

        /// <summary>
        /// Gets mater of meaurement
        /// </summary>
        /// <returns>
        /// a node element of measurement data. Null if not found.
        /// </returns>
        private IExperimentFileNode MeasurementNode
        {
            get
            {
                // Looks up by the fully qualified container type first and by the short name only
                // when nothing matched, so either naming convention is found.
                var measurementNodes = manager.GetContainersFromType("NorneVex.Common.ExperimentV5.Experiment.MeasurementContainer");


                if (measurementNodes.Count() == 0)
                    measurementNodes = manager.GetContainersFromType("MeasurementContainer");

                if (measurementNodes.Count() > 0)
                {
                    // The first match is unpacked on every access before it is returned, so
                    // callers can read its XmlNode directly.
                    measurementNodes.First().Unpack();
                    return measurementNodes.First();
                }
                else
                    return null;
            }
        }




        /// <summary>
        /// Returns null unless there is at least one scan axis. The loop copies the shared fields
        /// and the current axis into the same ScanInfo and stops at the first axis whose Start
        /// differs from its Stop after adding Reference. For example, an axis with Start 10, Stop
        /// 20 and Reference 0.5 gives Start 10.5 and Stop 20.5. If every axis has Start equal to
        /// Stop, the fields of the last axis remain.
        /// </summary>
        internal static ScanInfo ScanInfoFromRawScanInformation(CScanInformation originalInfo)
        {
            if (originalInfo == null)
                return null;
            if (originalInfo.ScanAxes == null)
                return null;
            if (originalInfo.ScanAxes.ScanAxisInfo == null)
                return null;

            if (originalInfo.ScanAxes.ScanAxisInfo.Count() == 0)
                return null;

            ScanInfo info = new ScanInfo();
            for (int i = 0; i < originalInfo.ScanAxes.ScanAxisInfo.Length; i++)
            {

                info.TimePerStep = originalInfo.TimePerStepEffective;
                info.Points = originalInfo.MeasurementPoints;
                ScanAxisInformation axisInfo = originalInfo.ScanAxes.ScanAxisInfo[i];
                info.Increment = axisInfo.Increment;
                info.Start = axisInfo.Start + axisInfo.Reference;
                info.Stop = axisInfo.Stop + axisInfo.Reference;
                // An axis without a unit gets an empty string rather than null.
                info.XUnit = axisInfo.Unit != null ? axisInfo.Unit.Base : string.Empty;
                info.ScanType = originalInfo.VisibleName;
                if (info.Start != info.Stop)
                    return info;
            }
            return info;
        }


        /// <summary>
        /// Create <see cref="TrackInfo"/>
        /// </summary>
        /// <param name="trackNode">the track node</param>
        /// <returns>the track info object if successful. Otherwise null</returns>
        private TrackInfo CreateTrackInfo(XElement trackNode)
        {
            // TrackInfoData is required: without it the whole track yields null, even if optic
            // data exists below the track node.
            TrackInfo trackInfo = new TrackInfo();

            XElement trackInfoNode = trackNode.Element("TrackInfoData");
            if (trackInfoNode == null)
                return null;

            // The LogicName attribute is read unconditionally, so TrackInfoData must carry it.
            trackInfo.LogicName = trackInfoNode.Attribute("LogicName").Value;

            XElement radiusNode = trackInfoNode.Element("Radius");
            if (radiusNode != null)
            {
                // Parsed with the invariant culture so a decimal point is read the same way on
                // every machine.
                trackInfo.Radius = Convert.ToDouble(radiusNode.Attribute("Value").Value, CultureInfo.InvariantCulture);
            }

            // Descendants searches the whole track subtree, so optics nested at any depth are
            // found. OpticInfoData entries are then told apart by their LogicName attribute.
            var trackInfoDatas = trackNode.Descendants("InfoData").Where(a => a.Attribute(XmlTypeName).Value == "OpticInfoData");



            if (trackInfoDatas.Count() > 0)
            {

                // The first OpticInfoData entry with the matching LogicName wins; later duplicates
                // are ignored.
                XElement goebelMirrorInfoNode = trackInfoDatas.FirstOrDefault(oie => oie.Attribute("LogicName").Value == "GM");

                if (goebelMirrorInfoNode != null)
                {
                    trackInfo.GoebelMirror = InfoDataReaderMountedOptics.InitFromNode(goebelMirrorInfoNode);
                }

                XElement sollerNode = trackInfoDatas.FirstOrDefault(oie => oie.Attribute("LogicName").Value == "Soller");
                if (sollerNode != null)
                {
                    trackInfo.Soller = InfoDataReaderMountedOptics.InitFromNode(sollerNode);
                }

                XElement primaryRotaryAbsorberInfoData = trackInfoDatas.FirstOrDefault(oie => oie.Attribute("LogicName").Value == "PrimaryRotaryAbsorber");
                if (primaryRotaryAbsorberInfoData != null)
                {
                    trackInfo.RotaryAbsorberInfo = InfoDataReaderMountedOptics.InitFromNode(primaryRotaryAbsorberInfoData);
                }

            }
            // For each slit type only the first matching InfoData element in document order is
            // used.
            var detectorSlitInfos = trackNode.Descendants("InfoData").Where(a => a.Attribute(XmlTypeName).Value == "DetectorSlitOpticInfoData");
            if (detectorSlitInfos.Count() > 0)
            {
                trackInfo.DetectorSlitInfo = InfoDataReaderMountedOptics.InitFromNode(detectorSlitInfos.First());
            }

            var fixedSlitInfoData = trackNode.Descendants("InfoData").Where(a => a.Attribute(XmlTypeName).Value == "FixedSlitInfoData");
            if (fixedSlitInfoData.Count() > 0)
            {
                trackInfo.FlixedSlitInfo = InfoDataReaderMountedOptics.InitFromNode(fixedSlitInfoData.First());
                // Writes the fixed slit description to trace listeners; this has no effect on the
                // returned object.
                Trace.WriteLine(trackInfo.FlixedSlitInfo.ToString());
            }

            var varSlitInfoData = trackNode.Descendants("InfoData").Where(a => a.Attribute(XmlTypeName).Value == "VarSlitInfoData");
            if (varSlitInfoData.Count() > 0)
            {
                trackInfo.VarSlitInfo = InfoDataReaderMountedOptics.InitFromNode(varSlitInfoData.First());
            }




            // The typed fallbacks below run only when the LogicName-based lookup found nothing, so
            // an OpticInfoData entry takes precedence over a dedicated SollerInfoData,
            // GoebelMirrorInfoData or RotaryAbsorberOpticInfoData element.
            if (trackInfo.Soller == null)
            {
                var sollerNode = from sn in trackNode.Descendants("InfoData") where sn.Attribute(XmlTypeName).Value == "SollerInfoData" select sn;
                if (sollerNode.FirstOrDefault() != null)
                {
                    trackInfo.Soller = InfoDataReaderMountedOptics.InitFromNode(sollerNode.FirstOrDefault());
                }
            }


            if (trackInfo.GoebelMirror == null)
            {
                var goebelMirrorNode = from gm in trackNode.Descendants("InfoData") where gm.Attribute(XmlTypeName).Value == "GoebelMirrorInfoData" select gm;
                if (goebelMirrorNode.FirstOrDefault() != null)
                {
                    trackInfo.GoebelMirror = InfoDataReaderMountedOptics.InitFromNode(goebelMirrorNode.FirstOrDefault());
                }
            }

            if (trackInfo.RotaryAbsorberInfo == null)
            {
                var rotaryAbsorberOpticInfoDataNode = from gm in trackNode.Descendants("InfoData") where gm.Attribute(XmlTypeName).Value == "RotaryAbsorberOpticInfoData" select gm;
                if (rotaryAbsorberOpticInfoDataNode.FirstOrDefault() != null)
                {
                    trackInfo.RotaryAbsorberInfo = InfoDataReaderMountedOptics.InitFromNode(rotaryAbsorberOpticInfoDataNode.FirstOrDefault());
                }
            }

            return trackInfo;
        }

        /// <summary>
        /// Fills the instrument parts of rawDataInfo from FixedInformation. Each section is
        /// optional and is left untouched when its element is absent, so the caller sees nulls for
        /// anything the file does not describe.
        /// </summary>
        private void ReadFixedInformationIntoRawData(RawDataInformation rawDataInfo, XElement fixedInformationNode)
        {
            // Only the first Drives and the first Detectors element are read.
            var driveInfoList = fixedInformationNode.Elements("Drives");
            if (driveInfoList.Count() > 0)
                rawDataInfo.DriveInfo = DriveInfos.CreateFromNode(driveInfoList.First());

            var detectors = fixedInformationNode.Elements("Detectors");
            if (detectors.Count() > 0)
                rawDataInfo.DetectorInfo = DetectorInfo.CreateFromNode(detectors.First());


            XElement methodInfoNode = fixedInformationNode.Element("MethodInformation");
            if (methodInfoNode != null)
            {
                // The method application type is taken from the first MethodInfoData child; when
                // none exists, the property keeps its default.
                InfoDataReader methodReader = InfoDataReader.InitFromChildNodeAndType(methodInfoNode, "MethodInfoData");
                if (methodReader != null)
                {
                    rawDataInfo.MethodApplicationType = methodReader.ParameterAsString("MethodApplicationType");
                }

                XElement measurementDescriptionNode = InfoDataReader.GetSingleInfoDataChildOfType(methodInfoNode, "MeasurementDescriptionInfoData");
                if (measurementDescriptionNode != null)
                {
                    // The dictionary is created only when a MeasurementDescriptionInfoData node
                    // exists; otherwise DescriptionInfo stays null.
                    rawDataInfo.DescriptionInfo = new Dictionary<string, string>();

                    var personalDataItems = measurementDescriptionNode.Elements("InfoList").Elements("InfoItem");
                    foreach (var personalInfoItem in personalDataItems)
                    {
                        string name = personalInfoItem.Attribute("Name").Value;
                        string value = personalInfoItem.Attribute("Value").Value;
                        // Items with an empty name are skipped, and on duplicate names the first
                        // value is kept, so a later item with the same name is ignored.
                        if (!string.IsNullOrEmpty(name) && !rawDataInfo.DescriptionInfo.ContainsKey(name))
                            rawDataInfo.DescriptionInfo.Add(name, value);
                    }


                }
            }

            // Newer layout: the tube is an InfoData element typed TubeInfoData somewhere under
            // Goniometer. The generator is searched for only when a tube was found in this layout.
            var tubeInfo = from tfd in fixedInformationNode.Elements("Goniometer").Descendants("InfoData") where tfd.Attribute(XmlTypeName).Value == "TubeInfoData" select tfd;
            if (tubeInfo.Count() > 0)
            {
                rawDataInfo.TubeInfo = TubeInfo.CreateFromNode(tubeInfo.First());

                var gendataInfoNode = from gdi in fixedInformationNode.Elements("Goniometer").Descendants("InfoData") where gdi.Attribute(XmlTypeName).Value == "GeneratorInfoData" select gdi;
                if (gendataInfoNode.Count() > 0)
                {
                    rawDataInfo.GeneratorInfo = GeneratorInfo.CreateFromNode(gendataInfoNode.First());
                }
            }
            else
            {
                //try old structure of file
                //there the tube is not within InfoData
                var tubeNodes = fixedInformationNode.Elements("Goniometer").Descendants("Tube");
                if (tubeNodes.Count() == 0)
                    tubeNodes = fixedInformationNode.Elements("Instrument").Descendants("Tube");

                if (tubeNodes.Count() > 0)
                {
                    var tubeInfoNode = tubeNodes.First();
                    rawDataInfo.TubeInfo = TubeInfo.CreateFromNode(tubeInfoNode);
                    var genDataNodes = tubeInfoNode.Elements("Generator");
                    if (genDataNodes.Count() > 0)
                    {
                        rawDataInfo.GeneratorInfo = GeneratorInfo.CreateFromNode(genDataNodes.First());
                    }
                }
            }






            // Tracks are read from Goniometer, or from Instrument when Goniometer is missing.
            var goniometerNode = fixedInformationNode.Element("Goniometer");
            if (goniometerNode == null)
                goniometerNode = fixedInformationNode.Element("Instrument");





            // Detector slit data follows the same order: Goniometer first, Instrument only when
            // Goniometer yields no match.
            var detectorSlitOpticInfoData = from dso in fixedInformationNode.Elements("Goniometer").Descendants("InfoData") where dso.Attribute(XmlTypeName).Value == "DetectorSlitOpticInfoData" select dso;
            if (detectorSlitOpticInfoData.Count() == 0)
            {
                detectorSlitOpticInfoData = from tfd in fixedInformationNode.Elements("Instrument").Descendants("InfoData") where tfd.Attribute(XmlTypeName).Value == "DetectorSlitOpticInfoData" select tfd;

            }
            if (detectorSlitOpticInfoData.Count() > 0)
            {
                rawDataInfo.DetectorSlitOpticInfoData = InfoDataReader.InitFromNode(detectorSlitOpticInfoData.First());
            }

            if (goniometerNode != null)
            {
                var primaryNode = goniometerNode.Element("PrimaryTracks");
                if (primaryNode != null)
                {
                    // CreateTrackInfo may return null, in which case the track property is set to
                    // null.
                    rawDataInfo.PrimaryTrack = CreateTrackInfo(primaryNode);
                }
                var secondaryNode = goniometerNode.Element("SecondaryTracks");
                if (secondaryNode != null)
                {
                    rawDataInfo.SecondaryTrack = CreateTrackInfo(secondaryNode);
                }
            }

        }

      
        /// <summary>
        /// Retrieve the string containing the category-description of a given raw data view, e.g. Temperature for temperature measurements.
        /// </summary>
        /// <param name="rawDataViewElement">The xml element describing the measurement series, cached in 
        /// <see cref="NorneVex.Common.ExperimentV5.Experiment.Data.DataContainer"/></param>
        /// <returns>a string or null</returns>
        private string CategoryOfRawDataView(XElement rawDataViewElement)
        {
            // Requires a Recording child; only the Category attribute is optional and yields null
            // when missing.
            XAttribute categoryAttribute = rawDataViewElement.Element("Recording").Attribute("Category");
            if (categoryAttribute != null)
                return categoryAttribute.Value;
            return null;
        }

        /// <summary>
        /// Retrieve the string containing the name of the measurement of a given raw data view
        /// </summary>
        /// <param name="rawDataViewElement"></param>
        /// <returns>the string value if found or null</returns>
        private string LogicNameOfElement(XElement rawDataViewElement)
        {
            // Returns the Recording element's LogicName, or null when the attribute is absent; the
            // Recording element itself must exist.
            XAttribute attribute = rawDataViewElement.Element("Recording").Attribute("LogicName");
            if (attribute != null)
                return attribute.Value;
            return null;
        }

        /// <summary>
        /// Retrieve the string containing the logic name of the input of a given raw data view
        /// </summary>
        /// <param name="rawDataViewElement"></param>
        /// <returns>the string value if found or null</returns>
        private string LogicNameOfParent(XElement rawDataViewElement)
        {
            // The value can be a path-like name; the caller keeps only the part after the last
            // '#'.
            XAttribute attribute = rawDataViewElement.Element("Recording").Attribute("ParentLogicName");
            if (attribute != null)
                return attribute.Value;
            return null;
        }


        /// <summary>
        /// determines if a given raw data views containes temperature information
        /// </summary>
        /// <param name="rawDataViewElement">The xml element describing the measurement series, cached in 
        /// <see cref="NorneVex.Common.ExperimentV5.Experiment.Data.DataContainer"/></param>
        /// <returns>true if it contains temperature data. Otherwise false</returns>
        private bool IsTemperatureView(XElement rawDataViewElement)
        {
            // A name with the temperature-data prefix counts as temperature unless it ends in
            // Humidity, and a name with the humidity-data prefix counts as temperature only when
            // it ends in Temperature. ActualTemperature also matches. Combined with
            // IsHumidityView, each name is at most one of the two kinds.
            string logicName = LogicNameOfElement(rawDataViewElement);
            if (logicName.StartsWith("NorneVex.Common.ExperimentV5.Experiment.Logic.NonAmbientTemperatureData") && !logicName.EndsWith("Humidity") ||
                logicName.StartsWith("NorneVex.Common.ExperimentV5.Experiment.Logic.NonAmbientHumidityData") && logicName.EndsWith("Temperature") ||
                logicName == "ActualTemperature")
                return true;
            return false;
        }

        /// <summary>
        /// determines if a given raw data views contains humidity information
        /// </summary>
        /// <param name="rawDataViewElement">The xml element describing the measurement series, cached in 
        /// <see cref="NorneVex.Common.ExperimentV5.Experiment.Data.DataContainer"/></param>
        /// <returns>true if it contains humidity data. Otherwise false</returns>
        private bool IsHumidityView(XElement rawDataViewElement)
        {
            // Mirror image of IsTemperatureView: a humidity-prefixed name counts unless it ends in
            // Temperature, a temperature-prefixed name counts only when it ends in Humidity, and
            // ActualHumidity matches as well.
            string logicName = LogicNameOfElement(rawDataViewElement);
            if (logicName.StartsWith("NorneVex.Common.ExperimentV5.Experiment.Logic.NonAmbientHumidityData") && !logicName.EndsWith("Temperature") ||
                logicName.StartsWith("NorneVex.Common.ExperimentV5.Experiment.Logic.NonAmbientTemperatureData") && logicName.EndsWith("Humidity") ||
                logicName == "ActualHumidity")
                return true;
            return false;


        }
        /// <summary>
        /// determines if a given raw data view contains measured data
        /// </summary>
        /// <param name="rawDataViewElement">The xml element describing the measurement series, cached in 
        /// <see cref="NorneVex.Common.ExperimentV5.Experiment.Data.DataContainer"/></param>
        /// <returns>true if it contains measured data, otherwise false</returns>
        private bool IsApplicableScanView(XElement rawDataViewElement) 
        {
            // A non-empty Category decides on its own: only Count is a scan view, so Category
            // Temperature returns false without looking at the logic name.
            string category = CategoryOfRawDataView(rawDataViewElement);
            if (!string.IsNullOrEmpty(category))
                return category == "Count";

            // Without a category, every view that is not temperature or humidity is treated as a
            // scan; for example, LogicName ActualTemperature returns false.
            if (IsTemperatureView(rawDataViewElement) ||
                IsHumidityView(rawDataViewElement))
                return false;

            return true;
        }

        /// <summary>
        /// Builds one RawDataInformation for a raw data node in four steps: fixed instrument
        /// information, choice of the final data route, slicing of its datum into scans, x axes and
        /// times, and finally status and time stamps. fileNode is the enclosing data container and
        /// is searched for views only when the route has no scan information.
        /// </summary>
        private RawDataInformation RetrieveRawDataInformation(IExperimentFileNode rawdatanode, IExperimentFileNode fileNode)
        {
            RawDataInformation resultInfo = new RawDataInformation();

            resultInfo.Rawdatanode = rawdatanode;
            List<ScanInfo> scanInfos = new List<ScanInfo>();

            List<XAxisInformation> xAxisInfos = new List<XAxisInformation>();

            var fixedInformationNode = rawdatanode.XmlNode.Element("FixedInformation");
            if (fixedInformationNode != null)
            {
                ReadFixedInformationIntoRawData(resultInfo, fixedInformationNode);
            }
            var routesNode = rawdatanode.XmlNode.Element("DataRoutes");
            XElement finalRouteElement = null;

            IRawData finalRoute = null;

            if (routesNode != null)
            {
                // Each DataRoute is deserialized to find its type. A route is chosen when it is
                // typed final or when it is the only route, and the last qualifying route in
                // document order is kept.
                var dataRoutes = routesNode.Elements("DataRoute");
                foreach (var dataRouteNode in dataRoutes)
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(DataRoute));
                    DataRoute dataRoute = (DataRoute)serializer.Deserialize(dataRouteNode.CreateReader());

                    if (dataRoute.RouteType == RouteType.final || dataRoutes.Count() == 1)
                    {
                        finalRouteElement = dataRouteNode;
                        finalRoute = dataRoute;
                    }
                }
            }
            else
            {
                // Without DataRoutes the raw data node itself is deserialized and used as the
                // route, and its XML element serves as the route element.
                RawData data = rawdatanode.DeserializeAs<RawData>();
                finalRoute = data;
                finalRouteElement = rawdatanode.XmlNode;
            }

            int measurementStep = 0;

           
            // All slicing is skipped when there is no route or the route has no datum; the result
            // then carries only fixed information, status and time stamps.
            if (!IsEmptyOfScans(finalRoute))
            {

                var externalPath = finalRouteElement.Attribute("ExternalPath");
                var fileAccessRoot = string.Empty;

                if (externalPath != null)
                {
                    fileAccessRoot = externalPath.Value;
                }

                if (!string.IsNullOrEmpty(fileAccessRoot))
                {
                    // One leading backslash is removed so Path.Combine gets a relative root; for
                    // example, \data and a.raw combine to data\a.raw rather than a path rooted at
                    // the drive root.
                    if (fileAccessRoot[0] == '\\')
                        fileAccessRoot = fileAccessRoot.Substring(1);
                }
                var extLocations = finalRouteElement.Descendants("ExtLocations").Elements("string");
                if (extLocations.Count() > 0)
                {
                    finalRoute.ExtLocations = new string[extLocations.Count()];
                    int i = 0;
                    foreach (var extLocNode in extLocations)
                    {
                        // Each external location is stored both on the route and on the result, in
                        // the same order as the string elements.
                        finalRoute.ExtLocations[i] = Path.Combine(fileAccessRoot, extLocNode.Value);
                        resultInfo.ExtLocations.Add(finalRoute.ExtLocations[i]);
                        i++;
                    }
                }


                IEnumerable<XElement> rawDataViews = null;
                IEnumerable<XElement> varyingRawDataViews = null;
                List<double> times = null;

                if (finalRoute.ScanInformation != null)
                {
                    // With scan information, views come from the chosen route only. The
                    // MeasuredTime fixed view, if present, supplies the time list that is attached
                    // to every scan of this route.
                    rawDataViews = finalRouteElement.Descendants("RawDataView").Where(a => a.Attribute(XmlTypeName).Value == "RecordedRawDataView");
                    varyingRawDataViews = finalRouteElement.Descendants("RawDataView").Where(a => a.Attribute(XmlTypeName).Value == "VaryingRawDataView");
                    var rawTimeDataRange = finalRouteElement.Descendants("RawDataView").Where(a => a.Attribute(XmlTypeName).Value == "FixedRawDataView" && a.Attribute("LogicName").Value == "MeasuredTime");
                    if (rawTimeDataRange.Count() > 0)
                    {
                        var rawTimeDataRangeFirst = rawTimeDataRange.First();
                        int timeStart = Convert.ToInt32(rawTimeDataRangeFirst.Attribute("Start").Value);
                        int timeLength = Convert.ToInt32(rawTimeDataRangeFirst.Attribute("Length").Value);
                        times = RetrieveDoublesFromDatum(finalRoute, timeStart, timeLength);
                    }
                }
                else
                {
                    // Without scan information, recorded views are taken from the whole data
                    // container, across all of its routes.
                    rawDataViews = fileNode.XmlNode.Descendants("RawDataView").Where(a => a.Attribute(XmlTypeName).Value == "RecordedRawDataView");
                }


                // Varying views take priority: when any exist, the x axes come from their ScanAxes
                // field definitions and the computed axes below are not built.
                if (varyingRawDataViews != null && varyingRawDataViews.Count() > 0)
                {
                    foreach (var varyingDataView in varyingRawDataViews)
                    {
                      
                        var varyingNode = varyingDataView.Descendants("Varying").Where(a => a.Attribute("LogicName").Value == "ScanAxes");
                        foreach (var vn in varyingNode)
                        {
                            int start = Convert.ToInt32(varyingDataView.Attribute("Start").Value);
                            int length = Convert.ToInt32(varyingDataView.Attribute("Length").Value);

                            var fieldDefinitionNodes = vn.Descendants("FieldDefinitions");
                            // Each field definition reads one value at consecutive positions from
                            // the view's Start; for example, Start 100 with three definitions
                            // reads positions 100, 101 and 102, each as a one-element list.
                            int currentFieldStart = start;
                            foreach (var fieldDefinitionNode in fieldDefinitionNodes)
                            {
                                List<double> xValues = RetrieveDoublesFromDatum(finalRoute, currentFieldStart, 1);
                               
                                XAxisInformation ax = new XAxisInformation();
                                ax.Name = fieldDefinitionNode.Attribute("FieldName").Value;
                                ax.XValues = xValues;
                                xAxisInfos.Add(ax);
                                currentFieldStart++;
                            }
                        }
                    }
                }
                else if(finalRoute.ScanInformation != null && finalRoute.ScanInformation.ScanAxes != null && finalRoute.ScanInformation.ScanAxes.ScanAxisInfo != null)
                {
                    // Builds evenly spaced x values for each scan axis. The point count is (Stop -
                    // Start) / Increment rounded by Convert.ToInt32, and values are interpolated
                    // between Start and Stop. For example, Start 10, Stop 20 and Increment 2.5
                    // give points 4 and the values 10, 12.5, 15, 17.5, 20; with Increment 3 the
                    // quotient 3.33 rounds to 3, giving 10, 13.33, 16.67, 20.
                    foreach (var scanAxis in finalRoute.ScanInformation.ScanAxes.ScanAxisInfo)
                    {
                        XAxisInformation ax = new XAxisInformation();
                        ax.Name = scanAxis.AxisName;
                        ax.XValues = new List<double>();
                        int points = Convert.ToInt32((scanAxis.Stop-scanAxis.Start)/scanAxis.Increment);
                        for (int j = 0; j <= points; j++)
                        {
                            // When Start equals Stop, points is 0, so the single value Start is
                            // added and the division by zero is avoided.
                            ax.XValues.Add(points == 0 ? scanAxis.Start : (scanAxis.Stop * Convert.ToSingle(j) + scanAxis.Start * Convert.ToSingle(points - j)) / Convert.ToSingle(points));
                        }
                        xAxisInfos.Add(ax);
                    }

                }

                if (rawDataViews != null)
                {
                    // The index i also selects the instruction container in the fallback below, so
                    // views and instruction containers are matched by position.
                    for (int i = 0; i < rawDataViews.Count(); i++)
                    {
                        var rawDataView = rawDataViews.ElementAt(i);

                        if (rawDataView != null)
                        {
                            if (IsApplicableScanView(rawDataView))
                            {
                                int start = Convert.ToInt32(rawDataView.Attribute("Start").Value);
                                int length = Convert.ToInt32(rawDataView.Attribute("Length").Value);
                                string logicName = LogicNameOfElement(rawDataView);
                                string parentName = LogicNameOfParent(rawDataView);

                                if (!string.IsNullOrEmpty(parentName))
                                {
                                    // Keeps only the text after the last '#', for example a#b#c
                                    // becomes c, so it can be compared with detector logic names.
                                    int pos = parentName.LastIndexOf('#');
                                    if (pos != -1)
                                        parentName = parentName.Substring(pos + 1);
                                }


                                ScanInfo info = ScanInfoFromRawData(finalRoute, start, length);

                                if (info == null)
                                {
                                    // Fallback for routes without scan axes: scan infos are built
                                    // from an instruction container, or from the first one when
                                    // there are fewer containers than the view index. Their output
                                    // is appended, and the last entry receives this view's values.
                                    var instructions = ExperimentFileManager.GetInstructionContainer();

                                    IExperimentFileNode instruction = (instructions.Count() <= i) ? instructions.First() : instructions.ElementAt(i);
                                    //load instructions if no scanInfo is available
                                    InstructionsReader instructionReader = new InstructionsReader(instruction);

                                    var instructionScanInfos = instructionReader.CreateScanInfos();

                                    if (scanInfos == null)
                                        scanInfos = instructionScanInfos;
                                    else
                                        scanInfos.AddRange(instructionScanInfos);

                                    if (scanInfos.Count > 0)
                                    {
                                        info = scanInfos.Last();
                                        ApplyRawDataToScanInfo(finalRoute, info, start, length);
                                    }
                                }
                                else
                                {
                                    // Only scans built from the route itself get a name and a
                                    // detector; the detector is the first one whose LogicName
                                    // equals the trimmed parent name, or null.
                                    info.Name = logicName;
                                    info.DetectorInfo = resultInfo.DetectorInfo == null ? null : resultInfo.DetectorInfo.Detectors.FirstOrDefault(det => det.LogicName == parentName);
                                    scanInfos.Add(info);
                                }

                                if (info != null)
                                {
                                    // Every scan of the route receives the same x-axis list and
                                    // time list before CheckAxisInfo runs.
                                    info.XAxisInfo.AddRange(xAxisInfos);
                                    info.TimeValues = times;
                                    info.CheckAxisInfo();
                                }
                            }
                            else
                            {
                                // Views that are not scans can still contribute averages: the
                                // Statistics Mean is parsed with the invariant culture and stored
                                // as temperature or humidity. A later view of the same kind
                                // overwrites an earlier one.
                                var statistics = rawDataView.Element("Statistics");
                                if (statistics != null)
                                {
                                    try
                                    {
                                        double value = Convert.ToDouble(statistics.Attribute("Mean").Value, CultureInfo.InvariantCulture);
                                        if (IsTemperatureView(rawDataView))
                                            resultInfo.AverageTemperature = value;
                                        if (IsHumidityView(rawDataView))
                                            resultInfo.AverageHumidity = value;
                                    }
                                    catch { }

                                }
                            }
                        }
                    }
                }
                else
                {
                    // This branch runs only when no recorded views were found. It reads a single
                    // value starting at position 2 into the first scan info.
                    int channel = 2;
                    int count = 1;
                    if (scanInfos.Count == 0)
                    {
                        // When nothing has been collected yet, scan infos are created from the
                        // first instruction container after unpacking it.
                        var instructions = manager.GetInstructionContainer();
                        int j = 0;
                        IExperimentFileNode instruction = (instructions.Count() > j) ? instructions.First() : null;
                        //load instructions if no scanInfo is available
                        instruction.Unpack();
                        InstructionsReader instructionReader = new InstructionsReader(instruction);
                        scanInfos = instructionReader.CreateScanInfos();
                    }


                    // measurementStep is local and starts at zero on every call, so only the first
                    // scan info is filled here.
                    if (scanInfos.Count > measurementStep)
                    {
                        ApplyRawDataToScanInfo(finalRoute, scanInfos[measurementStep], channel, count);
                        scanInfos[measurementStep].XAxisInfo.AddRange(xAxisInfos);
                    }
                    measurementStep++;
                }
            }

            // A missing MeasurementStatus element maps to Unknown. Enum.Parse throws for text that
            // is not a member of MeasStatus.
            string status = rawdatanode.XmlNode.Element("MeasurementStatus") != null ?
                rawdatanode.XmlNode.Element("MeasurementStatus").Value : RawDataInformation.MeasStatus.Unknown.ToString();

            resultInfo.MeasurementStatus = (RawDataInformation.MeasStatus)Enum.Parse(typeof(RawDataInformation.MeasStatus), status);

            // Missing time stamps become DateTime.MinValue; present ones are parsed with the
            // current culture.
            resultInfo.TimeStampStarted = rawdatanode.XmlNode.Element("TimeStampStarted") != null ?
                DateTime.Parse(rawdatanode.XmlNode.Element("TimeStampStarted").Value) : DateTime.MinValue;

            resultInfo.TimeStampFinished = rawdatanode.XmlNode.Element("TimeStampFinished") != null ?
                DateTime.Parse(rawdatanode.XmlNode.Element("TimeStampFinished").Value) : DateTime.MinValue;

            // The collected scans are handed over in one call after all views have been processed.
            resultInfo.SetInfos(scanInfos);

            return resultInfo;
        }


        /// <summary>
        /// Unpacks each compressed data container before reading it and returns one
        /// RawDataInformation per raw data node, in container order. An exception from any node
        /// stops the whole call.
        /// </summary>
        public IEnumerable<RawDataInformation> RetrieveScanInformation()
        {
            List<RawDataInformation> results = new List<RawDataInformation>();
            var dataNodes = manager.GetDataContainer();

            foreach (var dataNode in dataNodes)
            {
                if (dataNode.IsCompressed)
                    dataNode.Unpack();

                var rawdatanodes = manager.RawDataNotesFromDataNode(dataNode);
                foreach (var rawdatanode in rawdatanodes)
                {
                    results.Add(RetrieveRawDataInformation(rawdatanode, dataNode));
                }
            }

            return results;
        }


        /// <summary>
        /// Checks if the given raw data does not hold any raw data information. These are measurements, which were performed
        /// in Dachcontrol (pre Diffrac.Measurements) Versions.
        /// This depends on how the structures are created. Recently only partly filled containers will be written to experimentfiles
        /// </summary>
        /// <param name="rawData">The raw data to check for no data in the structure</param>
        /// <returns></returns>
        private bool IsEmptyOfScans(IRawData rawData)
        {
            // A route counts as empty when it is null or carries no datum;
            // RetrieveRawDataInformation then skips all slicing.
            if (rawData == null)
                return true;
            if (rawData.Datum == null)
                return true;

            return false;
        }

        public bool IsValidExperimentLoaded { get; set; }


        public string VersionString { get; set; }

        /// <summary>
        /// Checks whether <see cref="DataExtraction"/> can read file structure.
        /// </summary>
        /// <param name="versionString">the version string to check. Taken from file struture, usually experiment.command.exe</param>
        /// <returns></returns>
        public static bool IsVersionValidForReading(string versionString)
        {
            // Accepts 3.1.8 and later. For example, 3.1.7 is rejected, 3.2 is accepted because
            // Minor is above 1, and 3.1 is rejected because a missing build component parses as
            // -1. Text that does not parse also returns false.
            System.Version codeVersion;
            if (System.Version.TryParse(versionString, out codeVersion))
            {
                if (codeVersion.Major > 3 || (codeVersion.Major == 3  && codeVersion.Minor > 1) || (codeVersion.Major == 3  && codeVersion.Minor == 1 && codeVersion.Build >= 8))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Extracts measurement information form given file.
        /// </summary>
        /// <param name="filename">the filename to extract from</param>
        /// <returns>a <see cref="DataExtraction"/> instance.</returns>
        public static DataExtraction ExtractDataFromFile(string filename)
        {
            // The structure is loaded immediately, so RetrieveScanInformation and the sample
            // accessors can be called on the returned instance.
            DataExtraction extractor = new DataExtraction();
            extractor.manager = ExperimentFileManagerFactory.CreateExperimentFileManager();
            extractor.manager.LoadStructureFromFile(filename);

            return extractor;
        }

        public static DataExtraction ExtractDataFromStream(Stream stream)
        {
            // Same as ExtractDataFromFile, but the structure is read from the stream.
            DataExtraction extractor = new DataExtraction();

            extractor.manager = ExperimentFileManagerFactory.CreateExperimentFileManager();
            extractor.manager.LoadStructureFromStream(stream);

            return extractor;
        }

        public static string LoadAsStringFromFile(string filename)
        {
            // Uses its own manager, independent of any instance, and returns the XML text of the
            // first data container after unpacking it, or null when the file has none.
            IExperimentFileManager fileManager = ExperimentFileManagerFactory.CreateExperimentFileManager();
            fileManager.LoadStructureFromFile(filename);

            var dataContainers = fileManager.GetContainersFromType("NorneVex.Common.ExperimentV5.Experiment.Data.DataContainer");
            if (dataContainers.Count() > 0)
            {
                dataContainers.First().Unpack();
                return dataContainers.First().XmlNode.ToString();
            }
            return null;
        }

        public static string LoadAsStringFromStream(Stream stream)
        {
            // Stream counterpart of LoadAsStringFromFile with the same first-container rule and
            // null result.
            IExperimentFileManager fileManager = ExperimentFileManagerFactory.CreateExperimentFileManager();
            fileManager.LoadStructureFromStream(stream);

            var dataContainers = fileManager.GetContainersFromType("NorneVex.Common.ExperimentV5.Experiment.Data.DataContainer");
            if (dataContainers.Count() > 0)
            {
                dataContainers.First().Unpack();
                return dataContainers.First().XmlNode.ToString();
            }
            return null;
        }

        public static string LoadMeasurementInfoFromFile(string filename)
        {
            // Returns the XML text of the first instruction container after unpacking it, or null
            // when there is none.
            IExperimentFileManager fileManager = ExperimentFileManagerFactory.CreateExperimentFileManager();
            fileManager.LoadStructureFromFile(filename);

            var containers = fileManager.GetContainersFromType("NorneVex.Common.ExperimentV5.Experiment.InstructionContainer");
            if (containers.Count() > 0)
            {
                containers.First().Unpack();
                return containers.First().XmlNode.ToString();
            }
            return null;
        }


        /// <summary>
        /// Static and writable, so a change is seen by every user of the class in the process.
        /// </summary>
        public static double blankingValue = -9999.0;


        /// <summary>
        /// Looks for a SampleInfo child named paramName under Description. The root is searched
        /// when it is itself a MeasurementContainer, otherwise its first MeasurementContainer
        /// child, and only when neither exists the SerializedObject/MeasurementContainer path.
        /// Unlike GetSampleInfoParam, the SerializedObject/Description path is not checked.
        /// </summary>
        public bool HasSampleInfoParam(string paramName)
        {
            IExperimentFileNode measureContainer = MeasurementNode;
            if (measureContainer == null)
                return false;
            XElement measurementContainerNode = measureContainer.XmlNode.Name == "MeasurementContainer" ? measureContainer.XmlNode : measureContainer.XmlNode.Elements("MeasurementContainer").FirstOrDefault();
            if (measurementContainerNode != null)
                return measurementContainerNode.Elements("Description").Elements("SampleInfo").Elements(paramName).Any();
            return measureContainer.XmlNode.Elements("SerializedObject").Elements("MeasurementContainer").Elements("Description").Elements("SampleInfo").Elements(paramName).Any();
        }

        /// <summary>
        /// Returns null when there is no measurement container and an empty string when none of the
        /// searched locations holds the parameter. Four locations are tried in order: the root as
        /// MeasurementContainer, its MeasurementContainer child,
        /// SerializedObject/MeasurementContainer, and SerializedObject directly. The first location
        /// holding the parameter wins, and its Value attribute is returned.
        /// </summary>
        public string GetSampleInfoParam(string paramName)
        {
            IExperimentFileNode measureContainer = MeasurementNode;
            if (measureContainer == null)
                return null;

            XElement measurementContainerNode = measureContainer.XmlNode.Name == "MeasurementContainer" ? measureContainer.XmlNode : null;
            if (measurementContainerNode != null && measurementContainerNode.Elements("Description").Elements("SampleInfo").Elements(paramName).Any())
            {
                return measurementContainerNode.Elements("Description").Elements("SampleInfo").Elements(paramName).First().Attribute("Value").Value;
            }

            measurementContainerNode = measureContainer.XmlNode.Elements("MeasurementContainer").Count() > 0 ? measureContainer.XmlNode.Elements("MeasurementContainer").First() : null;
            if (measurementContainerNode != null && measurementContainerNode.Elements("Description").Elements("SampleInfo").Elements(paramName).Any())
            {
                return measurementContainerNode.Elements("Description").Elements("SampleInfo").Elements(paramName).First().Attribute("Value").Value;
            }


            if (measureContainer.XmlNode.Elements("SerializedObject").Elements("MeasurementContainer").Any() &&
                measureContainer.XmlNode.Elements("SerializedObject").Elements("MeasurementContainer").Elements("Description").Elements("SampleInfo").Elements(paramName).Any())
            {
                return measureContainer.XmlNode.Elements("SerializedObject").Elements("MeasurementContainer").Elements("Description").Elements("SampleInfo").Elements(paramName).First().Attribute("Value").Value;
            }
            else if (measureContainer.XmlNode.Elements("SerializedObject").Elements("Description").Elements("SampleInfo").Elements(paramName).Any())
            {
                return measureContainer.XmlNode.Elements("SerializedObject").Elements("Description").Elements("SampleInfo").Elements(paramName).First().Attribute("Value").Value;
            }

            return string.Empty;
        }

        public bool CanGetSampleName {

            // True when a SampleId entry exists in one of the locations HasSampleInfoParam
            // searches.
            get { return HasSampleInfoParam("SampleId"); }
        }

        public string SampleName {

            // May be an empty string when the SampleId parameter is absent, or null when there is
            // no measurement container.
            get { return GetSampleInfoParam("SampleId"); }
        }

        public bool HasMeasurementDescriptionParam(string paramName)
        {
            // False both when there is no measurement container and when the matching entry has no
            // Value attribute, because both cases yield null.
            return GetMeasurementDescriptionParam(paramName) != null;
        }

        /// <summary>
        /// Reads only when the measurement node's root element is itself named
        /// MeasurementContainer. It returns the Value of the first FieldRestrictionConnection whose
        /// FieldName equals paramName; the string casts yield null for missing attributes instead
        /// of throwing.
        /// </summary>
        public string GetMeasurementDescriptionParam(string paramName)
        {
            IExperimentFileNode measureContainer = MeasurementNode;
            if (measureContainer == null)
                return null;

            XElement measurementContainerNode = measureContainer.XmlNode.Name == "MeasurementContainer" ? measureContainer.XmlNode : null;
            if (measurementContainerNode != null)
            {
                return measurementContainerNode.Elements("KeyValueData").Elements("XmlFieldConnections").Elements("FieldRestrictionConnection").Where(c => (string)c.Attribute("FieldName") == paramName).Select(c => (string)c.Attribute("Value")).FirstOrDefault();
            }

            return null;
        }

        public bool CanGetSampleComment{

            // True when a Comment entry with a Value attribute exists under the root
            // MeasurementContainer.
            get { return HasMeasurementDescriptionParam("Comment"); }
        }

        public string SampleComment {

            // Null when there is no Comment entry or the node's root is not named
            // MeasurementContainer.
            get { return GetMeasurementDescriptionParam("Comment"); }
        }
    }

}
