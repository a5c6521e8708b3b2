/*
 * Callback types for Facebook results, constrained to IResult, and for Unity visibility changes.
 */
namespace Facebook.Unity
{
    public delegate void FacebookDelegate<T>(T result) where T: IResult;
    public delegate void HideUnityDelegate(bool isUnityShown);
}
