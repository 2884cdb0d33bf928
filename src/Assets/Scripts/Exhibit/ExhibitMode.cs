/*
 * Reports whether the process was launched with the -exhibit argument, checked once when the class
 * is first used.
 */
using UnityEngine;
using System;

namespace com.lordelix.TIAD
{
    public static class ExhibitMode
    {

		static ExhibitMode()
		{
            string[] arg = Environment.GetCommandLineArgs();
            for (int i = 0; i < arg.Length; i++)
            {
                // The match is exact and case-sensitive.
                if (arg[i].Equals("-exhibit"))
                {
                    Enabled = true;
                    break;
                }
            }
		}

        public static bool Enabled { get; private set; }
    }
}
