// Stand-in for DOTween (DG.Tweening): the game imports the namespace and calls nothing of it.
namespace DG.Tweening
{
	/// <summary>
	/// Placeholder: a namespace needs a type to exist.
	/// </summary>
	internal static class NamespacePlaceholder
	{
	}
}
