global using Structs = SdlUtils.Structs;
global using Enums = SdlUtils.Enums;
