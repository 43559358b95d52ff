/*
 * Builds the path of a Recordings subfolder beside the executing assembly's file, falling back to
 * a bare relative "\Recordings\" path when the assembly location is null.
 */
using System;
using System.Reflection;
using System.IO;


namespace Toolbox.VideoControl
{
	public class DefaultFolders
	{
		public DefaultFolders()
		{
		}

        public String GetRecordingFolder()
        {
            String currentDir = Assembly.GetExecutingAssembly().Location;
            if (currentDir != null)
                currentDir = Path.GetDirectoryName(currentDir);
            else
                currentDir = "";

            return currentDir + @"\Recordings\";
        }
    }
}
