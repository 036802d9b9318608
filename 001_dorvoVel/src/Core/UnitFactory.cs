/*
 * Turns a unit type name read from a stream into a new audio unit instance. The static constructor
 * fills a dictionary from type name to a private creator method before any member is used.
 * CreateUnit looks the name up and calls that creator with one shared UnitCreateParams bundle.
 * Each creator reads only the fields its unit's constructor takes, so which of NumInChans,
 * NumOutChans, FPS, Device and FreeParam matter depends on the type name. FreeParam is read as an
 * integer for Input and Output, as text for the two EQs, and as a plugin key for VSTPlugIn.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Linq;

namespace dorvoVel.Core
{
    static class UnitFactory
    {
        /// <summary>
        /// Every creator has this signature, so a new unit's creator must take the whole parameter
        /// bundle and return the base type before it can be added to the dictionary.
        /// </summary>
        private delegate AudioUnitBase CreatorMethod(UnitCreateParams p);
        /// <summary>
        /// Keys use the default string comparer, which is ordinal and case-sensitive, so "mixer"
        /// does not match "Mixer".
        /// </summary>
        private static Dictionary<string, CreatorMethod> Creator;      

        /// <summary>
        /// The runtime runs a static constructor once, before the first access to the class, so
        /// Creator is already filled when CreateUnit first runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static UnitFactory()
        {
            InitCreators();
        }

        /// <summary>
        /// The collection initializer calls Add for each pair. A repeated key throws
        /// ArgumentException inside the static constructor, which leaves the whole class unusable
        /// through TypeInitializationException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void InitCreators()
        {
            //this dictionary serves the simplified conversion from string as
            //a part of stream to instance. Every unit understood has a corresponding
            //function to call. Only for some units there are different method calls.

            Creator = new Dictionary<string, CreatorMethod>
            {
                {"Player", CreatePlayer},
                {"Input", CreateInput},
                {"Output", CreateOutput},
                {"Splitter", CreateSplitter},
                {"MatrixMixer", CreateMatrixMixer},
                {"MatrixSwitcher", CreateMatrixSwitcher},
                {"Mixer", CreateMixer},
                {"MasterVolume", CreateMasterVolume},
                {"OctaveEQ", CreateOctaveEQ},
                {"TimeDelay", CreateTimeDelay},
                {"MultiChPlayer", CreateMultiChPlayer},
                {"MultiChRecorder", CreateMultiChRecorder},
                {"DynPanning", CreateDynPanning},
                {"DynPanning2", CreateDynPanning2},
                {"LevelMeter", CreateLevelMeter},
                {"VSTPlugIn", CreateVSTPlugIn},
                {"IpodUnit", CreateIpodUnit},
                {"ParameticEQ", CreateParameticEQ},
                {"LowPassFilter", CreateLowPassFilter},
                {"HighPassFilter", CreateHighPassFilter},
                {"NotchFilter", CreateNotchFilter},
                {"LowShelfFilter", CreateLowShelfFilter},
                {"HighShelfFilter", CreateHighShelfFilter},
                {"BandPassFilter", CreateBandPassFilter},
                {"AllPassFilter", CreateAllPassFilter},
                {"Crossover", CreateCrossover},
                {"NoiseGen", CreateNoiseGen},
                {"Scope", CreateScope},
                {"Compressor", CreateCompressor},
                {"Pitch", CreatePitch},
                {"StreamingServer", CreateStreamingServer},
                {"StreamingClient", CreateStreamingClient},
            };

        }

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException for a name that is not registered,
        /// for example "Ipod" instead of "IpodUnit". It throws ArgumentNullException for a null
        /// name. No default unit is returned in either case.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static AudioUnitBase CreateUnit(string UnitType, UnitCreateParams p)
        {
            //new units have to register here
            return Creator[UnitType](p);
        }

        /// <summary>
        /// A source unit, so it is sized by NumOutChans. Output below uses NumInChans instead.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static AudioUnitBase CreateInput(UnitCreateParams p)
        {
            // XmlConvert.ToInt32 parses with XML number rules and does not depend on the current
            // culture. A FreeParam of "3" gives 3. Text that is not a number throws
            // FormatException, and a value too large for an int throws OverflowException. These
            // exceptions reach the caller of CreateUnit.
            return new Input(p.UnitName,
                System.Xml.XmlConvert.ToInt32(p.FreeParam),
                p.SampleRate,
                p.NumOutChans,
                p.Device,
                p.SampleBuffer);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static AudioUnitBase CreateOutput(UnitCreateParams p)
        {
            return new Output(p.UnitName,
                System.Xml.XmlConvert.ToInt32(p.FreeParam),
                p.SampleRate,
                p.NumInChans,
                p.Device,
                p.SampleBuffer);
        }

        /// <summary>
        /// Only the input count is passed, so any NumOutChans in the bundle is ignored for this
        /// type.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static AudioUnitBase CreateMixer(UnitCreateParams p)
        {
            return new Mixer(p.UnitName,
                p.SampleRate,
                p.NumInChans);
        }

        /// <summary>
        /// Takes both counts in the order inputs then outputs. MatrixSwitcher below uses the same
        /// order.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static AudioUnitBase CreateMatrixMixer(UnitCreateParams p)
        {
            return new MatrixMixer(p.UnitName,
                p.SampleRate,
                p.NumInChans,
                p.NumOutChans);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static AudioUnitBase CreateMatrixSwitcher(UnitCreateParams p)
        {
            return new MatrixSwitcher(p.UnitName,
                p.SampleRate,
                p.NumInChans,
                p.NumOutChans);
        }

        /// <summary>
        /// Only the output count is passed. The number of inputs is left to the Splitter
        /// constructor.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static AudioUnitBase CreateSplitter(UnitCreateParams p)
        {
            return new Splitter(p.UnitName,
                p.SampleRate,
                p.NumOutChans);
        }

        /// <summary>
        /// FPS is passed only to the player, recorder and panning units. Every other creator
        /// ignores it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static AudioUnitBase CreatePlayer(UnitCreateParams p)
        {
            return new Player(p.UnitName,
                p.SampleRate,
                p.NumOutChans,
                p.FPS);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static AudioUnitBase CreateMultiChPlayer(UnitCreateParams p)
        {
            return new MultiChPlayer(p.UnitName,
                p.SampleRate,
                p.NumOutChans,
                p.FPS);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static AudioUnitBase CreateMultiChRecorder(UnitCreateParams p)
        {
            return new MultiChRecorder(p.UnitName,
                p.SampleRate,
                p.NumInChans,
                p.FPS);
        }

        /// <summary>
        /// Here the output count comes before the input count, the reverse of MatrixMixer. Swapping
        /// them would compile without error but would size the unit wrongly whenever the two counts
        /// differ. DynPanning2 uses the same order.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static AudioUnitBase CreateDynPanning(UnitCreateParams p)
        {
            return new DynPanning(p.UnitName,
                p.SampleRate,
                p.NumOutChans,
                p.NumInChans,
                p.FPS);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static AudioUnitBase CreateDynPanning2(UnitCreateParams p)
        {
            return new DynPanning2(p.UnitName,
                p.SampleRate,
                p.NumOutChans,
                p.NumInChans,
                p.FPS);
        }

        /// <summary>
        /// FreeParam is passed as raw text, not parsed. The channel count comes from NumOutChans.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static AudioUnitBase CreateParameticEQ(UnitCreateParams p)
        {
            return new ParameticEQ(p.UnitName,
                p.SampleRate,
                p.FreeParam,
                p.NumOutChans);
        }

        /// <summary>
        /// Same shape as ParameticEQ, but the channel count comes from NumInChans.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static AudioUnitBase CreateOctaveEQ(UnitCreateParams p)
        {
            return new OctaveEQ(p.UnitName,
               p.SampleRate,
                p.FreeParam,
               p.NumInChans);
        }

        /// <summary>
        /// Only the name and sample rate are passed. The same holds for Compressor, TimeDelay and
        /// Scope, so channel counts in the bundle have no effect on these units.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static AudioUnitBase CreateIpodUnit(UnitCreateParams p)
        {
            return new IpodUnit(p.UnitName,
               p.SampleRate);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static AudioUnitBase CreateCompressor(UnitCreateParams p)
        {
            return new Compressor(p.UnitName,
               p.SampleRate);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static AudioUnitBase CreateTimeDelay(UnitCreateParams p)
        {
            return new TimeDelay(p.UnitName,
                p.SampleRate);
        }

        /// <summary>
        /// Each of the filter creators that follow, along with Crossover and NoiseGen, passes
        /// NumOutChans as its only channel count.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static AudioUnitBase CreateLowPassFilter(UnitCreateParams p)
        {
            return new LowPassFilter(p.UnitName,
                p.SampleRate,
                p.NumOutChans);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static AudioUnitBase CreateHighPassFilter(UnitCreateParams p)
        {
            return new HighPassFilter(p.UnitName,
                p.SampleRate,
                p.NumOutChans);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static AudioUnitBase CreateHighShelfFilter(UnitCreateParams p)
        {
            return new HighShelfFilter(p.UnitName,
                p.SampleRate,
                p.NumOutChans);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static AudioUnitBase CreateLowShelfFilter(UnitCreateParams p)
        {
            return new LowShelfFilter(p.UnitName,
                p.SampleRate,
                p.NumOutChans);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static AudioUnitBase CreateNotchFilter(UnitCreateParams p)
        {
            return new NotchFilter(p.UnitName,
                p.SampleRate,
                p.NumOutChans);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static AudioUnitBase CreateBandPassFilter(UnitCreateParams p)
        {
            return new BandPassFilter(p.UnitName,
                p.SampleRate,
                p.NumOutChans);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static AudioUnitBase CreateAllPassFilter(UnitCreateParams p)
        {
            return new AllPassFilter(p.UnitName,
                p.SampleRate,
                p.NumOutChans);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static AudioUnitBase CreateCrossover(UnitCreateParams p)
        {
            return new Crossover(p.UnitName,
                p.SampleRate,
                p.NumOutChans);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static AudioUnitBase CreateNoiseGen(UnitCreateParams p)
        {
            return new NoiseGen(p.UnitName,
                p.SampleRate,
                p.NumOutChans);
        }

        /// <summary>
        /// Passes the input count. MasterVolume and Pitch below do the same.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static AudioUnitBase CreateLevelMeter(UnitCreateParams p)
        {
            return new LevelMeter(p.UnitName,
                p.SampleRate,
                p.NumInChans);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static AudioUnitBase CreateMasterVolume(UnitCreateParams p)
        {
            return new MasterVolume(p.UnitName,
                p.SampleRate,
                p.NumInChans);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static AudioUnitBase CreateScope(UnitCreateParams p)
        {
            return new Scope(p.UnitName,
                p.SampleRate);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static AudioUnitBase CreatePitch(UnitCreateParams p)
        {
            return new Pitch(p.UnitName,
                p.SampleRate,
                p.NumInChans);
        }

        /// <summary>
        /// Takes both counts, inputs first. StreamingClient follows the same order.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static AudioUnitBase CreateStreamingServer(UnitCreateParams p)
        {
            return new StreamingServer(p.UnitName,
                p.SampleRate,
                p.NumInChans,
                p.NumOutChans);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static AudioUnitBase CreateStreamingClient(UnitCreateParams p)
        {
            return new StreamingClient(p.UnitName,
                p.SampleRate,
                p.NumInChans,
                p.NumOutChans);
        }

        /// <summary>
        /// Resolves the file path of the plugin whose name equals FreeParam, then builds the unit.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static AudioUnitBase CreateVSTPlugIn(UnitCreateParams p)
        {
            // The empty string is never used, because both the try and the catch assign path.
            var path = string.Empty;

            try
            {
                // Single throws when no entry matches, and also when two or more entries share the
                // name. Where throws if VSTPlugins is null. Every such exception is caught, so a
                // duplicate or missing plugin name does not stop unit creation.
                path = p.VSTPlugins.Where(mid => mid.plugin == p.FreeParam).Select(mid => mid.fullpath).Single();
            }
            catch
            {
                // Every lookup failure takes this path. For example, two list entries named
                // "Reverb" give "Dummy" rather than either entry's path.
                path = "Dummy";
            }

            // FreeParam is passed again along with path, so the unit still gets the requested
            // plugin name when path is "Dummy".
            return new VSTPlugIn(p.UnitName,
                p.SampleRate,
                path,
                p.NumInChans,
                p.NumOutChans,
                p.FreeParam);
        }
    }
}
