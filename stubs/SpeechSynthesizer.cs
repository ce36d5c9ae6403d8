/*
 * Stand-in for System.Speech's synthesizer, which Mono lacks: instead of speaking a sentence it
 * writes it, with the rate, as one line to standard output.
 */
using System;

namespace System.Speech.Synthesis
{
    public class SpeechSynthesizer
    {
        public int Rate { get; set; }

        public void Speak(string textToSpeak)
        {
            Console.WriteLine("speak (rate " + Rate + "): " + textToSpeak);
        }

        public void Dispose()
        {
        }
    }
}
