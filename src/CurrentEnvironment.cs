/*
 * Detects the host platform, the operating system release, the process bitness and the installed
 * .NET Framework folders, all through static members. On Unix hosts it runs uname with -s, -r or
 * -m and keeps each first output line in a static field, so later calls reuse it. Platform and
 * CurrentOperatingSystem branch on those strings there, and on Environment.OSVersion elsewhere.
 * InstalledDotNetFrameWorks lists the v* folders under the Windows directory's
 * Microsoft.NET\Framework and turns any failure into text instead of an exception.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Utilities.Interfaces;
using Environment = System.Environment;

namespace Utilities
{
   public class CurrentEnvironment : UtilitiesAbstractFactory<ICurrentEnvironment>
   {
      /// <summary>
      /// First line of uname -s output, shared by all callers and filled on first use. A null or
      /// empty value counts as not yet read, so uname runs again on the next call.
      /// </summary>
      private static string _strUname;
      /// <summary>
      /// First line of uname -r, the kernel release that CurrentOperatingSystem matches by prefix.
      /// </summary>
      private static string _strUnameRelease;
      private static string _strUnameArch;

      public static OSPlatform Platform
      {
         get
         {
            // Any PlatformID other than Unix is reported as Windows without starting a process.
            if (Environment.OSVersion.Platform != PlatformID.Unix)
            {
               return OSPlatform.Windows;
            }

            // Darwin is compared case-sensitively, while the Linux test below ignores case, so
            // "Linux" and "linux" both match; any other kernel name gives Unknown.
            if (uname() == "Darwin")
            {
               return OSPlatform.MacOS;
            }

            if (string.Equals(uname(), "linux", StringComparison.OrdinalIgnoreCase))
            {
               return OSPlatform.Linux;
            }

            return OSPlatform.Unknown;
         }
      }

      /// <summary>
      /// Appended to the Windows directory read from WINDIR1, or from WINDIR2 when the first is
      /// unset or empty.
      /// </summary>
      private const string FRAMEWORK_PATH = "\\Microsoft.NET\\Framework";
      private const string WINDIR1 = "windir";
      private const string WINDIR2 = "SystemRoot";

      public static OperatingSystem CurrentOperatingSystem
      {
         get
         {
            string rel;

            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
               if (uname() == "Darwin")
               {
                  rel = unameRelease();
                  if (rel == null)
                  {
                     return OperatingSystem.UnknownMacOS;
                  }

                  // The prefixes include the dot, so the whole major number must match: "16.7.0"
                  // gives MacOSSierra, while "18.0" fails every test and falls through to
                  // UnknownMacOS.
                  if (_strUnameRelease.StartsWith("17."))
                  {
                     return OperatingSystem.macOSHighSierra;
                  }

                  if (_strUnameRelease.StartsWith("16."))
                  {
                     return OperatingSystem.MacOSSierra;
                  }

                  if (_strUnameRelease.StartsWith("15."))
                  {
                     return OperatingSystem.MacOSElCapitan;
                  }

                  if (_strUnameRelease.StartsWith("14."))
                  {
                     return OperatingSystem.MacOSYosmite;
                  }

                  if (_strUnameRelease.StartsWith("13."))
                  {
                     return OperatingSystem.MacOSMavericks;
                  }

                  if (_strUnameRelease.StartsWith("12."))
                  {
                     return OperatingSystem.MacOSMountainLion;
                  }

                  if (rel.StartsWith("11."))
                  {
                     return OperatingSystem.MacOSLion;
                  }

                  if (rel.StartsWith("10."))
                  {
                     return OperatingSystem.MacOSSnowLeopard;
                  }

                  if (rel.StartsWith("9."))
                  {
                     return OperatingSystem.MacOSLeopard;
                  }

                  if (rel.StartsWith("8."))
                  {
                     return OperatingSystem.MacOSTiger;
                  }

                  return OperatingSystem.UnknownMacOS;
               }

               if (string.Equals(uname(), "linux", StringComparison.OrdinalIgnoreCase))
               {
                  return OperatingSystem.Linux;
               }

               return OperatingSystem.UnknownUnix;
            }

            // Non-Unix hosts are classified by OSVersion's PlatformID, then by its version
            // numbers.
            PlatformID pID = System.Environment.OSVersion.Platform;

            switch (pID)
            {
               case PlatformID.Win32S:
                  return OperatingSystem.Win311;
               case PlatformID.Win32Windows:
                  // The Win32Windows family differs only by minor version 0, 10 or 90; any other
                  // minor gives Unknown.
                  switch (System.Environment.OSVersion.Version.Minor)
                  {
                     case 0:
                        return OperatingSystem.Win95;
                     case 10:
                        return OperatingSystem.Win98;
                     case 90:
                        return OperatingSystem.WinME;
                  }
                  return OperatingSystem.Unknown;
               case PlatformID.Win32NT:
                  // The major version selects the family. Majors 5 and 6 also need the minor, e.g.
                  // 6.1 gives Win7, while major 10 gives Win10 whatever the minor.
                  switch (System.Environment.OSVersion.Version.Major)
                  {
                     case 3:
                        return OperatingSystem.WinNT351;
                     case 4:
                        return OperatingSystem.WinNT4;
                     case 5:
                        switch (System.Environment.OSVersion.Version.Minor)
                        {
                           case 0:
                              return OperatingSystem.Win2K;
                           case 1:
                              return OperatingSystem.WinXP;
                           case 2:
                              return OperatingSystem.Win2K3;
                        }
                        return OperatingSystem.Unknown;
                     case 6:
                        switch (System.Environment.OSVersion.Version.Minor)
                        {
                           case 0:
                              return OperatingSystem.WinVista;
                           case 1:
                              return OperatingSystem.Win7;
                           case 2:
                              return OperatingSystem.Win8;
                           case 3:
                              return OperatingSystem.Win81;
                        }
                        return OperatingSystem.Unknown;
                     case 10:
                        return OperatingSystem.Win10;
                  }
                  return OperatingSystem.Unknown;
               default:
                  return OperatingSystem.Unknown;
            }
         }
      }

      /// <summary>
      /// Starts uname -r only while the cache is empty and stores its first output line. A null or
      /// empty line leaves the cache unset, so the next call runs uname again.
      /// </summary>
      private static string unameRelease()
      {
         if (!String.IsNullOrEmpty(_strUnameRelease))
         {
            return _strUnameRelease;
         }

         // Redirecting standard output so it can be read here requires UseShellExecute to be
         // false.
         var info = new ProcessStartInfo("uname", "-r") {RedirectStandardOutput = true, UseShellExecute = false};
         using (var process = Process.Start(info))
         {
            process.Start();
            _strUnameRelease = process.StandardOutput.ReadLine();
            process.WaitForExit();
         }

         return _strUnameRelease;
      }

      /// <summary>
      /// Reports the bitness of the current process, not of the OS: a pointer is 8 bytes only in a
      /// 64-bit process.
      /// </summary>
      public static bool is64bit()
      {
         return Marshal.SizeOf(typeof(IntPtr)) == 8;
      }

      /// <summary>
      /// Exact, case-sensitive match on the machine string; any other uname -m output, or none,
      /// gives false.
      /// </summary>
      public static bool is64bitMac()
      {
         return unameArch() == "x86_64";
      }

      private static string unameArch()
      {
         if (!string.IsNullOrEmpty(_strUnameArch))
         {
            return _strUnameArch;
         }

         var info = new ProcessStartInfo("uname", "-m") {RedirectStandardOutput = true, UseShellExecute = false};
         using (var process = Process.Start(info))
         {
            process.Start();
            _strUnameArch = process.StandardOutput.ReadLine();
            process.WaitForExit();
         }

         return _strUnameArch;
      }

      /// <summary>
      /// Platform and CurrentOperatingSystem both call this, so once a non-empty answer is cached
      /// no further uname process is started.
      /// </summary>
      private static string uname()
      {
         if (!String.IsNullOrEmpty(_strUname))
         {
            return _strUname;
         }
      
         var info = new ProcessStartInfo("uname", "-s") {RedirectStandardOutput = true, UseShellExecute = false};
         using (var process = Process.Start(info))
         {
            process.Start();
            _strUname = process.StandardOutput.ReadLine();
            process.WaitForExit();
         }
      
         return _strUname;
      }

      /// <summary>
      /// Returns one version per line or an error text with message and stack trace, so callers get
      /// a string either way; a missing Framework folder ends in the error branch.
      /// </summary>
      public static string InstalledDotNetFrameWorks
      {
         get
         {
            try
            {
               return getDotNetVersions(getDotNetInstallationPath());
            }
            catch (Exception ex)
            {
               return "Error occurred while detecting frameworks: " + ex.Message + Environment.NewLine + ex.StackTrace;
            }
         }
      }

      /// <summary>
      /// Keeps what follows the last backslash plus one more character, the leading v:
      /// "...\Framework\vABC" yields "ABC". Each entry ends with a newline, and no matching folder
      /// gives an empty string.
      /// </summary>
      private static string getDotNetVersions(string installationPath)
      {
         var strRet = "";
         foreach (var dir in Directory.GetDirectories(installationPath, "v*"))
         {
            var pos = dir.LastIndexOf("\\") + 2;

            strRet += dir.Substring(pos, dir.Length - pos);
            strRet += Environment.NewLine;
         }

         return strRet;
      }

      private static string getDotNetInstallationPath()
      {
         // If both variables are missing, the result is just FRAMEWORK_PATH with no drive or
         // directory in front.
         var strWinDir = Environment.GetEnvironmentVariable(WINDIR1);

         if (String.IsNullOrEmpty(strWinDir))
         {
            strWinDir = Environment.GetEnvironmentVariable(WINDIR2);
         }

         return strWinDir + FRAMEWORK_PATH;
      }

      /// <summary>
      /// Not computed here; the value is read from the ConcreteFactory member of the factory base
      /// class.
      /// </summary>
      public static bool isPartOfActiveDirectoryDomain => ConcreteFactory.isPartOfActiveDirectoryDomain;
   }

   public enum OSPlatform
   {
      Windows,
      Linux,
      MacOS,
      Unknown
   }

   /// <summary>
   /// Members take implicit values in declaration order, so inserting one renumbers every later
   /// member. CurrentOperatingSystem returns Win311 for PlatformID.Win32S, not the Win32S member.
   /// </summary>
   public enum OperatingSystem
   {
      WinNT351, // Microsoft Windows NT 3.51
      WinNT4,   // Microsoft Windows NT 4.0
      Win95,    // Microsoft Windows 95
      Win98,    // Microsoft Windows 98
      WinME,    // Microsoft Windows Me
      Win2K,    // Microsoft Windows 2000 and Windows 2000 Datacenter Server
      Win2K3,   // Microsoft Windows XP Professional x64 Edition and Windows Server 2003
      WinXP,    // Microsoft Windows XP
      WinVista, // Microsoft Windows Vista
      Win7,     // Microsoft Windows 7
      Win8,     // Microsoft Windows 8
      Win81,    // Microsoft Windows 8.1
      Win10,    // Microsoft Windows 10
      Win11,    // Microsoft Windows 11

      UnknownMacOS, // Apple MacOS
      MacOSTiger, // Tiger
      MacOSLeopard,
      MacOSSnowLeopard,
      MacOSLion,
      MacOSMountainLion,
      MacOSMavericks,
      MacOSYosmite,
      MacOSElCapitan,
      MacOSSierra,
      macOSHighSierra,

      Linux,
      Win311, // Microsoft Win32 S
      Win32S,
      UnknownUnix,
      Unknown
   }
}
