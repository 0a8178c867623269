namespace vBot.Map;

/// <summary>The Map plug-in's view: the minimap window MainViewProvider keeps.</summary>
internal static class ViewProvider
{
    internal static Control GetView() => Views.MainViewProvider.Instance;
}
