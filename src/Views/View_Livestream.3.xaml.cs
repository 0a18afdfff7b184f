using quavoza.top0CameraTool.Entities;
using quavoza.top0CameraTool.Utils.Cache;
using quavoza.top0CameraTool.Utils.Extensions;
using quavoza.top0CameraTool.Utils.HTTP;
using quavoza.top0CameraTool.Utils.Messages;

namespace quavoza.top0CameraTool.Views;

/// <summary>
/// View_Livestream.xaml 的交互逻辑
/// </summary>
public partial class View_Livestream : ContentView
{
}
