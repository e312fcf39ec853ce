/*
 * Declares two global enums: broad platform families and specific operating-system releases.
 * Members have no explicit values, so numbers follow declaration order from zero and inserting a
 * member shifts all later values.
 */
using System;

public enum OSPlatform
{
     MacOS
    ,Windows
    ,Linux
    ,Unknown
}

public enum OperatingSystem
{
    Linux  
        ,MacOSTiger
        ,MacOSLeopard
        ,MacOSSnowLeopard
        ,MacOSLion
        ,MacOSMountainLion
        ,MacOSMavericks
        ,MacOSYosmite
        ,MacOSElCapitan
        ,MacOSSierra
        ,macOSHighSierra
        ,Unknown
        ,UnknownMacOS
        ,UnknownUnix
        ,Win311
        ,Win95  
        ,Win98  
        ,WinME
        ,WinNT351
        ,WinNT4  
        ,Win2K 
        ,WinXP 
        ,Win2K3 
        ,WinVista 
        ,Win7
        ,Win8
        ,Win81
        ,Win10
}
