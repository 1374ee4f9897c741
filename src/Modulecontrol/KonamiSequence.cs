/*
 * Detects when the latest key presses match the fixed eight-key pattern in Sequence by keeping a
 * sliding list of recent keys and checking whether the pattern is its tail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Forms;

namespace Modulecontrol
{
    public class KonamiSequence
    {
        /// <summary>
        /// Position dans la séquence d'entrée
        /// </summary>
        public int Position {
            get { return mPosition; }
            private set { mPosition = value; }
        }

        /// <summary>
        /// True when end equals the last end.Count items of sequence; false if end is longer, and
        /// true for an empty end.
        /// </summary>
        internal bool Is_end_of(List<Keys> sequence, List<Keys> end) 
         {
            if (end.Count > sequence.Count)
                return false;

            for (int i = 0; i < end.Count; i++)
            {
                if (sequence[i + sequence.Count - end.Count] != end[i])
                {
                    return false;
                }
            }
            
            return true;
         }

        /// <summary>
        /// Gère la séquence d'activation.
        /// </summary>
        public bool IsCompletedBy(Keys key)
        {
            // pressed is trimmed to Sequence.Count, so only the latest keys can match; the list is
            // not cleared after a match.
            pressed.Add(key);
            if(pressed.Count > Sequence.Count)
            {
                // deborde ?
                pressed.RemoveRange(0, pressed.Count - Sequence.Count);
            }
            
            if(Is_end_of(pressed, Sequence))
            {
                return true;
            }

            return false;
        }

        List<Keys> Sequence = new List<Keys> { Keys.Up, Keys.Up, Keys.Down, Keys.Down, Keys.Left, Keys.Right, Keys.Left, Keys.Right};

        int mPosition = -1;

        List<Keys> pressed = new List<Keys>();

    }

}
