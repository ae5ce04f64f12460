/*
 * Times code sections with Stopwatch timestamps, in up to 100 static slots chosen by index. Each
 * frame, BeginProfileUpdateLoop clears the per-frame counters. Every BeginProfile/EndProfile pair
 * around a section adds one call and its elapsed ticks to that slot, and EndProfileUpdateLoop
 * folds the frame into running totals. Getters and output methods read the slots afterwards; the
 * two average getters also store what they compute. All times are raw Stopwatch ticks.
 */
using System;

namespace Ixrero
{
	public static class Profile
	{
        /// <summary>
        /// timesUpdated, lastTime and totalTimeThisFrame are cleared every frame; the total* fields
        /// and averageTimesUpdated accumulate for the program's life.
        /// </summary>
        public class ProfileObject
        {
            public long beginTime;       
            public long endTime;   
            public long timesUpdated;
            public long lastTime;
            public long averageTime;
            public long totalAverageTime;
            public long totalTimeThisFrame;
            public long totalTime;
            public long totalTimesUpdated;
            public long averageTimesUpdated;
            public long totalFramesUpdated;
        }

        /// <summary>
        /// BeginProfile creates slots lazily, so unused entries stay null; MAX_PROFILE_OBJECTS is a
        /// compile-time constant, so declaring it after this line is fine.
        /// </summary>
        private static ProfileObject[] profileObjects = new ProfileObject[MAX_PROFILE_OBJECTS];
		
        public const int MAX_PROFILE_OBJECTS = 100;
        
        
        /// <summary>
        /// Timing of the whole update loop, kept apart from the slots.
        /// </summary>
        private static long beginTime = 0;
        private static long endTime = 0;
        private static long lastTime = 0;
        private static long timesUpdated = 0;
        
        private static long averageTime = 0;
        private static long totalTime = 0;
        
        /// <summary>
        /// Resets only per-frame counters, so values read after EndProfileUpdateLoop still describe
        /// the finished frame until this runs again.
        /// </summary>
        public static void BeginProfileUpdateLoop()
		{
            beginTime = System.Diagnostics.Stopwatch.GetTimestamp();
            
            foreach(ProfileObject pO in profileObjects)
            {
                if(pO != null)
                {
                    pO.timesUpdated = 0;
                    pO.lastTime = 0;
                    pO.totalTimeThisFrame = 0;
                }
            }
        }
        
        
        
        
        
        public static void EndProfileUpdateLoop()
		{
            endTime = System.Diagnostics.Stopwatch.GetTimestamp();
            
            // averageTime is the mean loop duration in ticks: loops of 100, 200 and 300 ticks give
            // totalTime 600 and averageTime 200.
            timesUpdated++;
            
            lastTime = endTime-beginTime;
            
            totalTime += lastTime;
            
            averageTime = totalTime / timesUpdated;
            
            foreach(ProfileObject pO in profileObjects)
            {
                // Slots that did not run this frame are skipped, so totalFramesUpdated counts only
                // frames in which the section ran.
                if(pO != null && pO.timesUpdated > 0)
                {
                    pO.totalFramesUpdated++;
                    
                    // Integer division: 10 calls over 3 frames gives 3.
                    pO.averageTimesUpdated = pO.totalTimesUpdated / pO.totalFramesUpdated;

                    // totalTime grows only here, once per frame, while totalTimesUpdated grows on
                    // every EndProfile call, so until this runs the current frame's calls are
                    // counted but their time is not.
                    pO.totalTime += pO.totalTimeThisFrame;
                }
            }
        }
        
        
        
        /// <summary>
        /// index must be 0 to 99; a second call before EndProfile overwrites beginTime.
        /// </summary>
        public static void BeginProfile(int index)
		{
            if(profileObjects[index] == null)
                profileObjects[index] = new ProfileObject();
                
            profileObjects[index].beginTime = System.Diagnostics.Stopwatch.GetTimestamp();
        }
        
        
        
        
        
        /// <summary>
        /// Must follow BeginProfile on the same index, since only BeginProfile creates the slot and
        /// sets beginTime.
        /// </summary>
        public static void EndProfile(int index)
		{
            profileObjects[index].timesUpdated++;
            
            profileObjects[index].totalTimesUpdated++;
            
            profileObjects[index].endTime = System.Diagnostics.Stopwatch.GetTimestamp();

            profileObjects[index].lastTime =profileObjects[index].endTime-profileObjects[index].beginTime;
            
            profileObjects[index].totalTimeThisFrame += profileObjects[index].lastTime;
        }
        
        
        
        /// <summary>
        /// Mean ticks per call this frame, stored back into the slot: totalTimeThisFrame 900 over 3
        /// calls gives 300. With no calls this frame, the last stored average is returned.
        /// </summary>
        public static long GetAverageTime(int index)
		{

			if(profileObjects[index].timesUpdated > 0)
	            profileObjects[index].averageTime = 
	                profileObjects[index].totalTimeThisFrame / 
	                profileObjects[index].timesUpdated;
    	
            return profileObjects[index].averageTime;
        }
        
        /// <summary>
        /// Divides the time of closed frames by every call counted so far; with no calls it returns
        /// the stored value, initially 0.
        /// </summary>
        public static long GetTotalAverageTime(int index)
		{

			if(profileObjects[index].totalTimesUpdated > 0)
	            profileObjects[index].totalAverageTime = 
	                profileObjects[index].totalTime / 
	                profileObjects[index].totalTimesUpdated;
    	
            return profileObjects[index].totalAverageTime;
        }
        
        
        
        public static long GetLastTime(int index)
		{
            return profileObjects[index].lastTime;
        }
        
        
        
        public static long GetTotalTimeThisFrame(int index)
		{
            return profileObjects[index].totalTimeThisFrame;
        }
        
        
        
        public static long GetTotalTimesUpdated(int index)
		{
            return profileObjects[index].totalTimesUpdated;
        }
        
        
        public static long GetTimesUpdated(int index)
		{
            return profileObjects[index].timesUpdated;
        }
        
        
        public static long GetAverageTimesUpdated(int index)
		{
            return profileObjects[index].averageTimesUpdated;
        }
        
        
        public static long GetTotalFramesUpdated(int index)
		{
            return profileObjects[index].totalFramesUpdated;
        }
        
        
        /// <summary>
        /// Does nothing for a slot never begun; printing the averages also updates their stored
        /// values.
        /// </summary>
        public static void OutputProfileStatsToConsole(int index, string profileName)
		{

            if(profileObjects[index] == null)
                return;
                
            System.Console.WriteLine("------------ " + profileName + " ------------");

            System.Console.WriteLine("Times Updated This Frame: " + GetTimesUpdated(index));
            System.Console.WriteLine("Total Times Updated: " + GetTotalTimesUpdated(index));
            System.Console.WriteLine("Total Frames Updated: " + GetTotalFramesUpdated(index));
            System.Console.WriteLine("Average Times Updated Pre Frame: " + GetAverageTimesUpdated(index));

            System.Console.WriteLine("");

            System.Console.WriteLine("Average Time In Total: " + GetTotalAverageTime(index));
            System.Console.WriteLine("Average Time This Frame: " + GetAverageTime(index));
            System.Console.WriteLine("Total Time This Frame: " + GetTotalTimeThisFrame(index));
            	
            System.Console.WriteLine("----------------------------------------");
        }






        /// <summary>
        /// Appends a plain-text block, creating any missing directory; FileMode.Append creates the
        /// file or opens it at its end.
        /// </summary>
        public static void OutputProfileStatsToFile(int index, string profileName, string fileName)
		{ 
	        if(profileObjects[index] == null)
	            return;
	        
	        string directory = System.IO.Path.GetDirectoryName(fileName);
	        
	        if(!string.IsNullOrEmpty(directory) && !System.IO.Directory.Exists(directory))
			{
    			System.IO.Directory.CreateDirectory(directory);
	      	}
    	
        	System.IO.FileStream f = System.IO.File.Open(fileName, System.IO.FileMode.Append);

            System.IO.StreamWriter writer = new System.IO.StreamWriter(f);
            
        	writer.WriteLine("------------ " + profileName + " ------------");
    	
            writer.WriteLine("Times Updated This Frame: " + GetTimesUpdated(index));
            writer.WriteLine("Total Times Updated: " + GetTotalTimesUpdated(index));
            writer.WriteLine("Total Frames Updated: " + GetTotalFramesUpdated(index));
            writer.WriteLine("Average Times Updated Per Frame: " + GetAverageTimesUpdated(index));
            
            writer.WriteLine("");
            writer.WriteLine("Average Time In Total: " + GetTotalAverageTime(index));
            writer.WriteLine("Average Time This Frame: " + GetAverageTime(index));
            writer.WriteLine("Total Time This Frame: " + GetTotalTimeThisFrame(index));
            
            writer.WriteLine("----------------------------------------");
            
            writer.Close();
            
            f.Close();
        }
        
        
        
        /// <summary>
        /// Keeps the file as one Profile element with one child per write, named by profileName,
        /// which must therefore be a valid XML name. A new file gets the declaration and the
        /// Profile tags; an existing file is rewritten from the start of its closing tag.
        /// </summary>
        public static void OutputProfileStatsToXMLFile(int index, string profileName, string fileName)
		{
            if(profileObjects[index] == null)
                return;

            bool fileExists = System.IO.File.Exists(fileName);

            string directory = System.IO.Path.GetDirectoryName(fileName);
	        
	        if(!string.IsNullOrEmpty(directory) && !System.IO.Directory.Exists(directory))
        	{
	            System.IO.Directory.CreateDirectory(directory);
        	}

            System.IO.FileStream fStream = System.IO.File.Open(fileName, System.IO.FileMode.OpenOrCreate);

            System.Xml.XmlTextWriter writer = 
                new System.Xml.XmlTextWriter(fStream, System.Text.Encoding.Default);

            if(!fileExists)
			{
                writer.WriteStartDocument();
                
                writer.WriteStartElement("Profile");
            }
			else if (writer.BaseStream.CanSeek)
            {
                const string kLastElementEnd = "</Profile>";
                // Moves back by the length of "</Profile>" so the new element overwrites that
                // closing tag, which is restored below; this relies on the file ending exactly
                // with that tag.
                writer.BaseStream.Seek(-kLastElementEnd.Length, System.IO.SeekOrigin.End);
            }

            writer.WriteStartElement(profileName);
                
                writer.WriteStartElement("TimesUpdatedThisFrame");
                writer.WriteString(GetTimesUpdated(index).ToString());
                writer.WriteEndElement();
                
                writer.WriteStartElement("TotalTimesUpdated");
                writer.WriteString(GetTotalTimesUpdated(index).ToString());
                writer.WriteEndElement();
                
                writer.WriteStartElement("TotalFramesUpdated");
                writer.WriteString(GetTotalFramesUpdated(index).ToString());
                writer.WriteEndElement();
                
                writer.WriteStartElement("AverageTimesUpdatedPerFrame");
                writer.WriteString(GetAverageTimesUpdated(index).ToString());
                writer.WriteEndElement();
                
                writer.WriteStartElement("AverageTimeInTotal");
                writer.WriteString(GetTotalAverageTime(index).ToString());
                writer.WriteEndElement();
                
                writer.WriteStartElement("AverageTimeThisFrame");
                writer.WriteString(GetAverageTime(index).ToString());
                writer.WriteEndElement();
                
                writer.WriteStartElement("TotalTimeThisFrame");
                writer.WriteString(GetTotalTimeThisFrame(index).ToString());
                writer.WriteEndElement();
                
            writer.WriteEndElement();

            if(!fileExists)
            {
                // Closes the Profile element opened above for a new file.
                writer.WriteEndElement();
                
                writer.WriteEndDocument();
                
                writer.Close();
                
                fStream.Close();

                return;
            }

            writer.Close();
            
            fStream.Close();
            
            const string kEnter = "</Profile>";
            
            // Restores the overwritten closing tag as plain text, because this writer never opened
            // Profile for an existing file.
            fStream = System.IO.File.Open(fileName, System.IO.FileMode.Append);
            
            System.IO.StreamWriter aWriter = new System.IO.StreamWriter(fStream);
            
            aWriter.Write(kEnter);
            aWriter.Close();
            
            fStream.Close();
        }
	}
}
