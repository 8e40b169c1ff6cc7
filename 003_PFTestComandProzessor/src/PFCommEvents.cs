/*
 * Event argument types and two enums that report progress of a communication run and the text of
 * each sent or received message.
 */
using System;

namespace PFTestComandProzessor
{
    public class PFComStatusArgs : System.EventArgs
    {
        public int Menge { get;  set; }
        public int Position { get; set; }

        /// <summary>
        /// A fraction, not a percentage: Position 25 with Menge 200 gives 0.125. Menge 0 returns 0
        /// instead of the infinity or NaN that a double division would give.
        /// </summary>
        public double Percent
        {
            get
            {
                if (Menge != 0)
                    return (double)Position / (double)Menge;
                else
                    return 0;
            }
        }

        public string PFAntwort { get; set; }

        public PFComStatusArgsDescriptor MessageDescription { get; set; }

    }

    public class PFComMessageArgs : System.EventArgs
    {
        public string Text { get; set; }
        public PFComDirection DataType { get;  set; }
    }

    public enum PFComDirection
    {
        none,
        Send,
        Received
    }

    public enum PFComStatusArgsDescriptor
    {
        none,
        Status,
        ready
    }



}
