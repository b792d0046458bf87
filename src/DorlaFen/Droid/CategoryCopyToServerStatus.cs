/*
 * Three states tracking whether a category should be, needs, or was copied to the server.
 */
namespace DorlaFen.Droid
{
    public enum CategoryCopyToServerStatus { doNotCopy, needsToBeCopied, wasCopied};
}
