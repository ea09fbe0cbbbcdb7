/*
 * Exercises the data extraction end to end, on a plain XML sample and a zipped sample and on small
 * experiment files that the tests write to temporary files. Theories run one case for each sample
 * format. The helpers build the container markup, resolve sample paths and reduce the scan results
 * to a single scan. Two tests change process-wide state, Console.Out and
 * CultureInfo.CurrentCulture, and restore it in a finally block so that later tests see the usual
 * values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using NorneVex.Common.DataExtraction;
using NorneVex.Common.ExperimentV5.Experiment.Data;
using Xunit;

namespace NorneVex.Common.DataExtraction.Tests
{
    public class DataExtractionTests
    {
        private const string Plain = "experiment.xml";
        private const string Zipped = "experiment.brml";
        /// <summary>
        /// Container appends a short type, such as "Data.DataContainer", to this prefix to form the
        /// full TypeDesc, and the queries match on that full text.
        /// </summary>
        private const string Type = "NorneVex.Common.ExperimentV5.Experiment.";

        private static string Sample(string name)
        {
            return Path.Combine(AppContext.BaseDirectory, "samples", name);
        }

        private static string WriteFile(string contents)
        {
            // GetTempFileName creates an empty file that is then overwritten, and the tests never
            // delete it.
            string path = Path.GetTempFileName();
            File.WriteAllText(path, contents);
            return path;
        }

        private static string Container(string type, string content)
        {
            // The content sits inline in SerializedObject with the Representation set to
            // Serialized, so it is read as XML as it stands rather than unpacked.
            return "<Containers><TypeDesc>" + Type + type + "</TypeDesc><Representation>Serialized</Representation><SerializedObject>"
                + content + "</SerializedObject></Containers>";
        }

        private static string Experiment(string containers)
        {
            // The root declares the xsi prefix, so xsi:type attributes inside the container
            // content parse. It also adds the CreatingVersion element that the managers read as
            // Version.
            return WriteFile("<ExperimentCollection xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">"
                + "<CreatingVersion>3.1.8.0</CreatingVersion>" + containers + "</ExperimentCollection>");
        }

        private static ScanInfo SingleScan(DataExtraction extraction)
        {
            // Single throws unless there is exactly one raw data holding exactly one scan, so this
            // also checks those counts.
            return extraction.RetrieveScanInformation().Single().ScanInfos.Single();
        }

        private static double[] Rounded(IEnumerable<double> values)
        {
            // X values are computed as start plus index times increment, and they can differ from
            // the decimal literals in their last bits, so rounding to nine places lets them
            // compare equal.
            return values.Select(v => Math.Round(v, 9)).ToArray();
        }

        [Theory]
        [InlineData(Plain)]
        [InlineData(Zipped)]
        public void OpensAFileFromAPath(string name)
        {
            IExperimentFileManager manager = DataExtraction.ExtractDataFromFile(Sample(name)).ExperimentFileManager;

            Assert.True(manager.IsLoadedSuccessfully);
            Assert.Equal("3.1.8.0", manager.Version);
            // Only the plain sample has a master node and GUID to check.
            if (name == Plain)
            {
                Assert.Equal(new Guid("6f1c2a9e-3b47-4d0a-9a51-2c8e7f4b1d30"), manager.MasterGuid);
                Assert.Equal("ExperimentCollection", manager.MasterNode.Name);
            }
        }

        [Theory]
        [InlineData(Plain)]
        [InlineData(Zipped)]
        public void OpensAFileFromAStreamWithTheSameScans(string name)
        {
            using (Stream stream = File.OpenRead(Sample(name)))
            {
                // The stream is passed without being reset, so the extraction must detect the
                // format and read from the current position.
                DataExtraction extraction = DataExtraction.ExtractDataFromStream(stream);

                Assert.True(extraction.ExperimentFileManager.IsLoadedSuccessfully);
                Assert.Equal(new double[] { 120, 135, 150 }, SingleScan(extraction).Values);
            }
        }

        [Theory]
        [InlineData(Plain)]
        [InlineData(Zipped)]
        public void ExtractsTheScansOfTheFinalRoute(string name)
        {
            // The scan in both samples is the same, so one set of assertions covers the plain
            // format and the zipped format.
            RawDataInformation rawData = DataExtraction.ExtractDataFromFile(Sample(name)).RetrieveScanInformation().Single();
            ScanInfo scan = rawData.ScanInfos.Single();

            // the final route, not the measured one, and the blanked fourth point dropped
            Assert.Equal(new double[] { 120, 135, 150 }, scan.Values);
            Assert.Equal(new[] { "TwoTheta", "Theta" }, scan.XAxisInfo.Select(ax => ax.Name));
            // The axis keeps all four points, 10 + 3 × 0.02 = 10.06, while Values has three, so
            // the axis and the counts differ in length.
            Assert.Equal(new[] { 10, 10.02, 10.04, 10.06 }, scan.XAxisInfo[0].XValues);
            Assert.Equal(new[] { 0.5, 0.5, 0.5, 0.5 }, scan.TimeValues);
            Assert.Equal("Counter1D", scan.Name);
            Assert.Equal("Coupled TwoTheta/Theta", scan.ScanType);
            Assert.Equal(new double[] { 10, 10.06, 0.02, 0.5, 4 }, new[] { scan.Start, scan.Stop, scan.Increment, scan.TimePerStep, scan.Points });
            Assert.Equal("Degree", scan.XUnit);
            Assert.Equal("LynxEye", scan.DetectorInfo.LogicName);
            // The scan keeps a reference to the very RawDataInformation that returned it, not a
            // copy.
            Assert.Same(rawData, scan.RawDataInformation);
            // Path.Combine makes the expected separator match the platform that runs the test.
            Assert.Equal(new[] { Path.Combine("frames", "frame0.gfrm") }, rawData.ExtLocations);
            Assert.Equal(RawDataInformation.MeasStatus.Measured, rawData.MeasurementStatus);
            Assert.Equal(new DateTime(2026, 11, 2, 9, 16, 30), rawData.TimeStampFinished);
            Assert.Equal(25.3, rawData.AverageTemperature);
            // A humidity that is not recorded is reported as null rather than as zero.
            Assert.Null(rawData.AverageHumidity);
        }

        [Fact]
        public void ExtractsTheFixedInformation()
        {
            RawDataInformation rawData = DataExtraction.ExtractDataFromFile(Sample(Plain)).RetrieveScanInformation().Single();

            Assert.True(rawData.IsDriveInfoIncluded);
            Assert.Equal(new[] { "TwoTheta", "Theta" }, rawData.DriveInfo.Drives.Select(d => d.LogicName));
            Assert.Equal(new[] { "PointDetector", "LynxEye" }, rawData.DetectorInfo.Detectors.Select(d => d.LogicName));
            Assert.Equal("Cu", rawData.TubeInfo.ParameterAsString("TubeMaterial"));
            Assert.Equal(40, rawData.GeneratorInfo.Parameter("Voltage").ValueAsDouble);
            Assert.Equal(280, rawData.PrimaryTrack.Radius);
            Assert.Equal(50, rawData.PrimaryTrack.GoebelMirror.AbsolutePosition);
            Assert.Equal(100, rawData.PrimaryTrack.FlixedSlitInfo.RelativePosition);
            Assert.Equal("SecondarySoller", rawData.SecondaryTrack.Soller.LogicName);
            Assert.Equal("DetectorSlit", rawData.SecondaryTrack.DetectorSlitInfo.LogicName);
            Assert.Equal("5.2", rawData.DetectorSlitOpticInfoData.ParameterAsString("Opening"));
            Assert.Equal("0 10 4", rawData.MethodApplicationType);
            Assert.Equal("A. Berg", rawData.DescriptionInfo["Operator"]);
        }

        [Fact]
        public void ExtractsAnOlderRawDataFromTheInstructionContainer()
        {
            // Older layout: the RawData holds the Datum rows directly, with no routes, and its
            // scan comes from the instruction container. The view with Start 1 and Length 1 takes
            // the second comma-separated field of each row, so "1,50" gives 50.
            string path = Experiment(
                Container("Data.DataContainer", "<DataContainer>"
                    + "<RawDataView xsi:type=\"RecordedRawDataView\" Start=\"1\" Length=\"1\"><Recording Category=\"Count\" LogicName=\"Counter\" /></RawDataView>"
                    + "<RawData><FixedInformation><Instrument><Tube LogicName=\"Tube\" VisibleName=\"Co tube\">"
                    + "<Generator LogicName=\"Generator\" VisibleName=\"Generator\"><Voltage Unit=\"kV\" Value=\"35\" /></Generator></Tube></Instrument></FixedInformation>"
                    + "<Datum>1,50</Datum><Datum>1,60</Datum><Datum>1,70</Datum></RawData></DataContainer>")
                + Container("InstructionContainer", "<InstructionContainer><ScanInformation VisibleName=\"TwoTheta\"><ScanAxes>"
                    + "<ScanAxisInfo AxisName=\"TwoTheta\"><Start>5</Start><Stop>5.2</Stop><Increment>0.1</Increment></ScanAxisInfo>"
                    + "</ScanAxes></ScanInformation></InstructionContainer>"));

            RawDataInformation rawData = DataExtraction.ExtractDataFromFile(path).RetrieveScanInformation().Single();
            ScanInfo scan = rawData.ScanInfos.Single();

            Assert.Equal(new[] { 5, 5.2, 0.1 }, new[] { scan.Start, scan.Stop, scan.Increment });
            Assert.Equal(new double[] { 50, 60, 70 }, scan.Values);
            Assert.Equal("TwoTheta", scan.XAxisInfo.Single().Name);
            // The three values are 5 + i × 0.1 for i from 0 to 2, which ends at the instruction's
            // stop of 5.2.
            Assert.Equal(new[] { 5, 5.1, 5.2 }, Rounded(scan.XAxisInfo.Single().XValues));

            // the older layout of the tube, with its generator inside
            Assert.Equal("Co tube", rawData.TubeInfo.VisibleName);
            Assert.Equal(35, rawData.GeneratorInfo.Parameter("Voltage").ValueAsDouble);
            // A raw data without a status reads as Unknown.
            Assert.Equal(RawDataInformation.MeasStatus.Unknown, rawData.MeasurementStatus);
        }

        [Fact]
        public void ComputesTheXAxisOfASingleRouteFromStartToStop()
        {
            // A single DataRoute with no RouteType attribute is still read. The view with Start 0
            // and Length 1 takes the only field of each Datum.
            string path = Experiment(Container("Data.DataContainer", "<DataContainer><RawData><DataRoutes><DataRoute>"
                + "<ScanInformation VisibleName=\"TwoTheta\"><ScanAxes><ScanAxisInfo AxisName=\"TwoTheta\">"
                + "<Start>30</Start><Stop>30.04</Stop><Increment>0.02</Increment></ScanAxisInfo><ScanAxisInfo AxisName=\"Theta\">"
                + "<Start>15</Start><Stop>15</Stop><Increment>0.01</Increment></ScanAxisInfo></ScanAxes></ScanInformation>"
                + "<DataViews><RawDataView xsi:type=\"RecordedRawDataView\" Start=\"0\" Length=\"1\"><Recording Category=\"Count\" LogicName=\"Counter\" /></RawDataView></DataViews>"
                + "<Datum>5</Datum><Datum>6</Datum><Datum>7</Datum></DataRoute></DataRoutes></RawData></DataContainer>"));

            ScanInfo scan = SingleScan(DataExtraction.ExtractDataFromFile(path));

            Assert.Equal(new double[] { 5, 6, 7 }, scan.Values);
            Assert.Equal(new[] { 30, 30.02, 30.04 }, Rounded(scan.XAxisInfo.Single(ax => ax.Name == "TwoTheta").XValues));
            // an axis that stays in place is at its start
            Assert.Equal(new double[] { 15 }, scan.XAxisInfo.Single(ax => ax.Name == "Theta").XValues);
            // There is no time per step in this scan, so no time values are built.
            Assert.Null(scan.TimeValues);
        }

        [Fact]
        public void UnpacksACompressedDataContainerForTheScansAndPacksItAgainOnSave()
        {
            // a copy of the plain sample whose data container is packed as Base64
            IExperimentFileManager manager = DataExtraction.CreateNewExperimentFileManager();
            manager.LoadStructureFromFile(Sample(Plain));
            IExperimentFileNode dataNode = manager.GetDataContainer().Single();
            // The node is marked as packed in memory and in its Representation element, so Save
            // writes its content as text instead of child elements.
            dataNode.IsCompressed = true;
            dataNode.XmlNode.Element("Representation").Value = "Base64";
            string packed = Path.GetTempFileName();
            manager.Save(packed);
            // Element returns only the first Containers element, and an empty Elements() there
            // means its SerializedObject holds text.
            Assert.Empty(XElement.Load(packed).Element("Containers").Element("SerializedObject").Elements());
            using (Stream stream = File.OpenRead(packed))
            {
                // Loading as text unpacks the container again, so its XML shows up in the string.
                Assert.Contains("<DataContainer>", DataExtraction.LoadAsStringFromStream(stream));
            }

            DataExtraction extraction = DataExtraction.ExtractDataFromFile(packed);
            Assert.Equal(new double[] { 120, 135, 150 }, SingleScan(extraction).Values);

            string saved = Path.GetTempFileName();
            // A file that was read with a packed container must stay packed when it is saved
            // again, and it must still give the same scan.
            extraction.ExperimentFileManager.Save(saved);
            Assert.Empty(XElement.Load(saved).Element("Containers").Element("SerializedObject").Elements());
            Assert.Equal(new double[] { 120, 135, 150 }, SingleScan(DataExtraction.ExtractDataFromFile(saved)).Values);
        }

        [Fact]
        public void ReadsTheSampleInformation()
        {
            // the measurement container of the plain sample is packed as Base64
            DataExtraction extraction = DataExtraction.ExtractDataFromFile(Sample(Plain));

            Assert.True(extraction.CanGetSampleName);
            Assert.Equal("Quartz standard", extraction.SampleName);
            Assert.True(extraction.HasSampleInfoParam("Material"));
            Assert.Equal("SiO2", extraction.GetSampleInfoParam("Material"));
            Assert.False(extraction.HasSampleInfoParam("Operator"));
            DataExtraction zipped = DataExtraction.ExtractDataFromFile(Sample(Zipped));
            Assert.True(zipped.CanGetSampleName);
            Assert.Equal("Quartz standard", zipped.SampleName);
            // A missing sample parameter gives an empty string, while a missing measurement
            // description parameter gives null.
            Assert.Equal(string.Empty, zipped.GetSampleInfoParam("Operator"));

            // with no Representation the packed state is read from xsi:type, in a Turkish culture too
            string unknown = WriteFile(File.ReadAllText(Sample(Plain)).Replace("<Representation>Base64</Representation>", ""));
            CultureInfo culture = CultureInfo.CurrentCulture;
            // Turkish casing maps "i" and "I" differently, so this checks that the xsi:type
            // comparison does not depend on the current culture.
            CultureInfo.CurrentCulture = new CultureInfo("tr-TR");
            try
            {
                Assert.Equal("Quartz standard", DataExtraction.ExtractDataFromFile(unknown).SampleName);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ReadsTheSampleComment()
        {
            DataExtraction extraction = DataExtraction.ExtractDataFromFile(Sample(Zipped));

            Assert.True(extraction.CanGetSampleComment);
            Assert.Equal("Quartz powder, back-loaded holder", extraction.SampleComment);
            Assert.Null(extraction.GetMeasurementDescriptionParam("Unknown"));
        }

        [Theory]
        [InlineData(Plain)]
        [InlineData(Zipped)]
        public void LoadsContainersAsText(string name)
        {
            Assert.Contains("<DataContainer>", DataExtraction.LoadAsStringFromFile(Sample(name)));
            // Both formats must yield the measurement container text, which holds the scan
            // instruction.
            Assert.Contains("<ScanInstruction LogicName=\"Scan1\">", DataExtraction.LoadMeasurementInfoFromFile(Sample(name)));
            using (Stream stream = File.OpenRead(Sample(name)))
            {
                Assert.Contains("<DataContainer>", DataExtraction.LoadAsStringFromStream(stream));
            }
        }

        [Fact]
        public void ChecksTheVersionForReading()
        {
            // The lower bound is inclusive. A two-part value is accepted, and text that does not
            // parse is rejected rather than throwing.
            Assert.True(DataExtraction.IsVersionValidForReading("3.1.8.0"));
            Assert.True(DataExtraction.IsVersionValidForReading("3.2.0.0"));
            Assert.True(DataExtraction.IsVersionValidForReading("4.0"));
            Assert.False(DataExtraction.IsVersionValidForReading("3.1.7.9"));
            Assert.False(DataExtraction.IsVersionValidForReading("2.9.9.0"));
            Assert.False(DataExtraction.IsVersionValidForReading("not a version"));
        }

        [Fact]
        public void QueriesTheContainersOfAPlainFile()
        {
            IExperimentFileManager manager = DataExtraction.CreateNewExperimentFileManager();
            manager.LoadStructureFromFile(Sample(Plain));

            // In a plain file the node names are element names, so the three containers also give
            // three SerializedObject nodes, six in all.
            Assert.Equal(3, manager.GetContainersFromName("Containers").Count());
            Assert.Equal(6, manager.GetContainersFromNames(new[] { "Containers", "SerializedObject" }).Count());
            Assert.Single(manager.GetContainersFromType(Type + "MeasurementContainer"));
            // Exactly one container of the plain sample is packed, the measurement container.
            Assert.Equal(Type + "MeasurementContainer", manager.GetSpecificContainers(node => node.IsCompressed).Single().TypeIdentifier);
            Assert.Equal(Type + "InstructionContainer", manager.GetInstructionContainer().Single().TypeIdentifier);
            IExperimentFileNode rawData = manager.RawDataNotesFromDataNode(manager.GetDataContainer().Single()).Single();
            Assert.Equal("RawData", rawData.XmlNode.Name.LocalName);

            // after a zipped stream, the same manager reads a plain stream as plain
            using (Stream stream = File.OpenRead(Sample(Zipped)))
                manager.LoadStructureFromStream(stream);
            using (Stream stream = File.OpenRead(Sample(Plain)))
                manager.LoadStructureFromStream(stream);
            // After a zipped stream, the same manager reads a plain stream as plain, and the plain
            // count of three Containers nodes holds again.
            Assert.Equal(3, manager.GetContainersFromName("Containers").Count());
        }

        [Fact]
        public void QueriesTheEntriesOfAZippedFile()
        {
            IExperimentFileManager manager = DataExtraction.CreateNewExperimentFileManager();
            manager.LoadStructureFromFile(Sample(Zipped));

            // In a zipped file the node names are the archive paths with forward slashes, whatever
            // the platform.
            Assert.Single(manager.GetContainersFromName("Experiment0/RawData0.xml"));
            Assert.Equal(2, manager.GetContainersFromNames(new[] { "Experiment0/RawData0.xml", "Experiment0/DataContainer.xml" }).Count());
            Assert.Equal("Experiment0/MeasurementContainer.xml", manager.GetContainersFromType(Type + "MeasurementContainer").Single().Name);
            // A bare root name with no dots matches as well, since only the part after the last
            // dot is used.
            Assert.Single(manager.GetContainersFromType("MeasurementContainer"));
            Assert.Equal(4, manager.GetSpecificContainers(node => node.Name.StartsWith("Experiment0/")).Count());
            Assert.Equal("Experiment0/InstructionContainer.xml", manager.GetInstructionContainer().Single().Name);
            IExperimentFileNode rawData = manager.RawDataNotesFromDataNode(manager.GetDataContainer().Single()).Single();
            Assert.Equal("Experiment0/RawData0.xml", rawData.Name);
        }

        [Fact]
        public void LoadsAFileCompletely()
        {
            // The first container is packed Base64 with an AssemblyDescription naming RawData as
            // its required type. The test expects its decoded object to be a RawData with the two
            // Datum rows asserted below.
            string path = WriteFile("<ExperimentCollection><Containers><AssemblyDescription>"
                + "<RequiredType>" + Type + "Data.RawData</RequiredType><FullName>NorneVex.Common.DataExtraction</FullName></AssemblyDescription>"
                + "<Representation>Base64</Representation><SerializedObject>H4sIAAAAAAACA7MJSix3SSxJtLMBkqW5doY6pgY2+hA2XMgMIaQPUw8AV/MVNDkAAAA=</SerializedObject></Containers>"
                + Container("Data.DataContainer", "<DataContainer />") + "</ExperimentCollection>");
            IExperimentFileManager manager = DataExtraction.CreateNewExperimentFileManager();

            manager.LoadFileCompletely(path);

            IExperimentFileNode node = manager.GetContainersFromType(Type + "Data.RawData").Single();
            Assert.Equal(new[] { "1,50", "1,60" }, Assert.IsType<RawData>(node.DecodedObject).Datum);
            Assert.Equal(new[] { "1,50", "1,60" }, node.DeserializeAs<RawData>().Datum);
            // The data container is stored as Serialized, so it gets no decoded object, even after
            // a complete load.
            Assert.Null(manager.GetDataContainer().Single().DecodedObject);
        }

        [Fact]
        public void SavesAPlainFileWithItsPackedContainers()
        {
            IExperimentFileManager manager = DataExtraction.CreateNewExperimentFileManager();
            manager.LoadStructureFromFile(Sample(Plain));
            string saved = Path.GetTempFileName();

            manager.Save(saved);

            DataExtraction extraction = DataExtraction.ExtractDataFromFile(saved);
            Assert.Equal(new double[] { 120, 135, 150 }, SingleScan(extraction).Values);
            Assert.Equal("Quartz standard", extraction.SampleName);

            IExperimentFileManager zipped = DataExtraction.CreateNewExperimentFileManager();
            zipped.LoadStructureFromFile(Sample(Zipped));
            // Only plain files can be saved; a manager holding a zipped file throws
            // NotSupportedException.
            Assert.Throws<NotSupportedException>(() => zipped.Save(saved));
        }

        [Fact]
        public void TheExamplePrintsWhatItExtracts()
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            // Console output is captured in a StringWriter so the example's printed lines can be
            // checked, and the original writer is put back in the finally block.
            Console.SetOut(output);
            try
            {
                Assert.Equal(0, ExtractScans.Program.Main(new[] { Sample(Zipped) }));
            }
            finally
            {
                Console.SetOut(console);
            }

            Assert.Contains("Sample: Quartz standard", output.ToString());
            Assert.Contains("Scan Counter1D (Coupled TwoTheta/Theta): 10 to 10.06 by 0.02 Degree, 0.5 s per step", output.ToString());
            // This is the third point, a TwoTheta of 10.04 with 150 counts, printed together with
            // the second axis position.
            Assert.Contains("TwoTheta=10.04 Theta=5.02 150", output.ToString());
        }

        [Fact]
        public void AnXmlFileOfAnotherRootDoesNotLoad()
        {
            IExperimentFileManager manager = DataExtraction.CreateNewExperimentFileManager();

            string path = WriteFile("<Settings><CreatingVersion>3.1.8.0</CreatingVersion></Settings>");
            // The file is well-formed XML, but its root is not ExperimentCollection, so nothing
            // loads.
            manager.LoadStructureFromFile(path);

            Assert.False(manager.IsLoadedSuccessfully);
            Assert.Null(manager.MasterNode);
            // it holds no containers, also in a manager that loaded a file before
            manager.LoadStructureFromFile(Sample(Plain));
            // A failed complete load after a successful one leaves the manager with no containers.
            // The extraction then gives an empty scan list rather than throwing.
            manager.LoadFileCompletely(path);
            Assert.False(manager.IsLoadedSuccessfully);
            Assert.Empty(manager.GetDataContainer());
            Assert.Empty(DataExtraction.ExtractDataFromFile(path).RetrieveScanInformation());
        }

        [Fact]
        public void AFileThatIsNotXmlThrows()
        {
            // Input that is not XML throws an XmlException rather than giving a manager that
            // failed to load.
            Assert.Throws<XmlException>(() => DataExtraction.ExtractDataFromFile(WriteFile("2theta,counts\n10,120\n")));
        }
    }
}
