/*
 * Static tracing entry point: Output takes a method, either by name or as a MethodBase, plus an
 * optional message that defaults to empty.
 */
using System;
using System.Reflection;

namespace TopApps
{
    public class Trace
    {
        private static Boolean firstRun = true;
		private static DateTime Now;
		
		public static void Output( String method, String message = "" )
		{
        }
		
		public static void Output( MethodBase method, String message = "" )
		{
        }
    }
}
