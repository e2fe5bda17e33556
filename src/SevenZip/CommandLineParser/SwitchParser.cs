using System;
using System.Collections;
using System.Collections.Generic;

namespace SevenZip.CommandLineParser
{
    /// <summary>
    /// This enum specifies the type of the switch.
    /// </summary>
    public enum SwitchType
    {
        /// <summary>
        /// Simple
        /// </summary>
        Simple,
        /// <summary>
        /// With minus character (+ or -)
        /// </summary>
        PostMinus,
        /// <summary>
        /// With limited size string after switch
        /// </summary>
        LimitedPostString,
        /// <summary>
        /// With unlimited size string after switch
        /// </summary>
        UnLimitedPostString,
        /// <summary>
        /// With char after switch
        /// </summary>
        PostChar
    }

    /// <summary>
    /// This class represents result of parsing.
    /// </summary>
    public class SwitchResult
    {
        /// <summary>
        /// Switch is defined by command string.
        /// </summary>
        public bool ThereIs;
        /// <summary>
        /// Switch parameter is defined with "-".
        /// </summary>
        public bool WithMinus;
        /// <summary>
        /// Index of non switch char after switch.
        /// </summary>
        public int PostCharIndex;     // if (-1), then there is not postchar
        /// <summary>
        /// List of strings after switch.
        /// </summary>
        public ArrayList PostStrings = new ArrayList();

        /// <summary>
        /// Default constructor for <see cref="SwitchResult"/>
        /// </summary>
        public SwitchResult()
        {
            // A new result reports the switch as absent; PostCharIndex keeps its default of 0
            // until set, and PostStrings starts as an empty list, never null.
            ThereIs = false;
        }
    }

    /// <summary>
    /// This class contains the template of the command line used for parsing.
    /// </summary>
    public class  CommandForm
    {
        /// <summary>
        /// If true, then string after switch is required
        /// </summary>
        public bool PostStringMode;
        /// <summary>
        /// The value which identifies the switch.
        /// </summary>
        public string IDString = "";

        /// <summary>
        /// Creates an instance of the <see cref="CommandForm"/>
        /// </summary>
        /// <param name="idString"></param>
        /// <param name="postStringMode"></param>
        public CommandForm(string idString, bool postStringMode)
        {
            // The values are stored as given, without checks, so a null idString replaces the
            // empty-string default.
            IDString = idString;
            PostStringMode = postStringMode;
        }
    }


    /// <summary>
    /// Pairs a set of characters with whether an empty choice from that set is accepted.
    /// </summary>
    internal class CommandSubCharsSet
    {
        public string Chars = "";
        /// <summary>
        /// Defaults to false, so an empty choice is refused unless this is set.
        /// </summary>
        public bool EmptyAllowed;
    }
}
