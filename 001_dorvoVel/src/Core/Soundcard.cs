/*
 * Abstract base for sound devices that holds a card's name, input and output counts, device index
 * and sample rate, and supplies default results for stream, volume, mute, info and control-panel
 * calls that subclasses override. EnumerateCards builds the card list from ASIO drivers through
 * BASS.ASIO: each driver index is initialised and, on success, its info is read into an
 * ASIOSoundcard. When no driver initialises, a single placeholder card is returned, so callers
 * always get an array with at least one entry. Subclasses must implement DestroyInput and
 * DestroyOutput.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Un4seen.Bass;
using Un4seen.BassAsio;
using Un4seen.BassWasapi;

namespace dorvoVel.Core
{
   abstract class Soundcard
   {

      internal string CardName
      { get; set; }

      internal int InputCount
      { get; private set; }

      internal int OutputCount
      { get; private set; }

      internal int CardID
      { get; private set; }

      internal virtual int Samplerate
      { get; set; }

      /// <summary>
      /// InputCount, OutputCount and CardID have private setters, so they are fixed after
      /// construction. Samplerate is virtual, so assigning it here runs a subclass override before
      /// that subclass's constructor body.
      /// </summary>
      internal Soundcard(string cardName, int Inputs, int Outputs, int id, int samplerate)
      {
         this.CardName = cardName;
         this.InputCount = Inputs;
         this.OutputCount = Outputs;
         this.CardID = id;
         this.Samplerate = samplerate;
      }

      internal abstract bool DestroyInput();

      internal abstract bool DestroyOutput();

      /// <summary>
      /// Without an override, both start methods return null rather than an empty list, so callers
      /// must check for null.
      /// </summary>
      internal virtual List<PinHandle> StartOutput(string name)
      {
         return null;
      }

      internal virtual List<PinHandle> StartInput(string name)
      {
         return null;
      }

      internal virtual bool SetInputVolume(int inputnum, float volume)
      {
         return false;
      }

      internal virtual bool SetOutputVolume(int outputnum, float volume)
      {
         return false;
      }

      internal virtual bool SetInputVolumedB(int inputnum, float volume)
      {
         return false;
      }

      internal virtual bool SetOutputVolumedB(int outputnum, float volume)
      {
         return false;
      }

      internal virtual bool SetInputMute(int inputnum, bool mute)
      {
         return false;
      }

      internal virtual bool SetOutputMute(int outputnum, bool mute)
      {
         return false;
      }

      /// <summary>
      /// Each volume getter returns negative infinity until a subclass overrides it.
      /// </summary>
      internal virtual float GetInputVolume(int inputnum)
      {
         return float.NegativeInfinity;
      }

      internal virtual float GetOutputVolume(int outputnum)
      {
         return float.NegativeInfinity;
      }

      internal virtual float GetOutputVolumedB(int outputnum)
      {
         return float.NegativeInfinity;
      }

      internal virtual float GetInputVolumedB(int inputnum)
      {
         return float.NegativeInfinity;
      }

      internal virtual bool GetInputMute(int inputnum)
      {
         return false;
      }

      internal virtual bool GetOutputMute(int outputnum)
      {
         return false;
      }

      internal virtual Dictionary<string, string> GetDeviceInfos()
      {
         return null;
      }

      internal virtual void OpenControlPanel()
      {
      }

      /// <summary>
      /// For example, with two ASIO drivers where only index 1 initialises, the result holds one
      /// card with CardID 1. With none, it holds the "No SoundDevice" card.
      /// </summary>
      internal static Soundcard[] EnumerateCards(int samplerate)
      {
         List<Soundcard> list = new List<Soundcard>();

         list.AddRange(EnumerateAsio(samplerate));

         // This fallback card has 48 inputs and 48 outputs at index 0.
         if (list.Count <= 0)
         {
            list.Add(new Sounddevices.ASIOSoundcard("No SoundDevice", 48, 48, 0, samplerate));
         }

         return list.ToArray();
      }

      private static void EnumerateWDM(int samplerate)
      {
         Bass.BASS_Init(0, samplerate, BASSInit.BASS_DEVICE_DEFAULT, IntPtr.Zero);
      }

      private static IEnumerable<Soundcard> EnumerateAsio(int samplerate)
      {

         // The method is an iterator, so each driver is initialised only when list.AddRange pulls
         // the next item.
         var deviceamount = BassAsio.BASS_ASIO_GetDeviceCount();

         for (int i = 0; i < deviceamount; i++)
         {
            if (BassAsio.BASS_ASIO_Init(i, BASSASIOInit.BASS_ASIO_THREAD))
            {
               // SetDevice makes index i current, so GetInfo fills inf from that driver.
               BassAsio.BASS_ASIO_SetDevice(i);
               var inf = new BASS_ASIO_INFO();

               BassAsio.BASS_ASIO_GetInfo(inf);

               var asio = new Sounddevices.ASIOSoundcard(inf.name, inf.inputs, inf.outputs, i, samplerate);

               yield return asio;
            }
            else
            {
               BassAsio.BASS_ASIO_ErrorGetCode();
            }
         }

      }

      private static IEnumerable<Soundcard> EnumerateWASAPI()
      {
         var devices = BassWasapi.BASS_WASAPI_GetDeviceInfos();

         for (int i = 0; i < devices.Length; i++)
         {
            var dev = devices[i];

            // Disabled devices are skipped.
            if (!dev.IsEnabled)
               continue;

            if (!BassWasapi.BASS_WASAPI_Init(i, dev.mixfreq, dev.mixchans, BASSWASAPIInit.BASS_WASAPI_SHARED, 8, 2, null, IntPtr.Zero))
            {
               Bass.BASS_ErrorGetCode();
            }

            BassWasapi.BASS_WASAPI_SetDevice(i);
            var info = BassWasapi.BASS_WASAPI_GetInfo();
            // A device with no info is skipped. Otherwise its channel count is used for both
            // inputs and outputs, and the rate comes from settings instead of a parameter.
            if (info == null)
               continue;

            yield return new Sounddevices.WASAPISoundcard(dev.name, info.chans, info.chans, i, Properties.Settings.Default.SampleRate);

         }
      }

   }
}
