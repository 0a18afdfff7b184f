namespace quavoza.top0CameraTool.Models.APP
{
    public class NavigationItemModel
    {
        public string Icon { get; set; }
        public string Text { get; set; }
    }
}
