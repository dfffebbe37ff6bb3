// Stand-in for an outside XNA user-interface sample: its root namespace, which the achievements
// screen imports; the sample's controls are in UserInterfaceSample.Controls.
namespace UserInterfaceSample
{
}
