#region Using Statements
#if WINDOWS || XBOX
#endif
#endregion

namespace Echoes
{
	static class Program
	{
		#region Private Variables
		
		#region Application Root
		/// <summary>
		/// Holds the application root.  
		/// </summary>
		static string appRoot = null;
		#endregion

		#endregion
		
		#region Private Methods

		#region Main
		static void Main(string[] args) 
		{
			System.IO.Directory.SetCurrentDirectory(System.AppContext.BaseDirectory);
			Game.Instance.Run();
		}
		#endregion
		
		#endregion
		
		#region Public Properties
		public static string ApplicationRoot
		{
			get
			{
				if (appRoot == null)
				{
					System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
					appRoot = assembly.Location;
					appRoot = System.IO.Path.GetDirectoryName(appRoot);
				}

				return appRoot;
			}
		}
		#endregion

		#region Public Methods

		#region ShowMessage
		public static void ShowMessage(string Message, string MoreInfo)
		{
		}
		#endregion
		
		#endregion


    }

}
