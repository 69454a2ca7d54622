// STAND-IN for the host's IADILCCProxy: the data-acquisition program that loads the plug-in owns
// this type and is not rebuilt here. The plug-in only keeps a pointer to it (SetControllingProxy),
// so this plainest declaration lets it compile; it is compiled into the plug-in project by a
// <Compile Include> in LanratiaLifeMonitorUI.csproj.
public struct IADILCCProxy
{
}
