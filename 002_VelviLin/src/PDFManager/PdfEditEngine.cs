/*
 * Two enumerations: a paper selection policy and a signature anchor position.
 */
namespace PDFManager;

public enum PaperPolicy
{
    PreferDetail,
    PreferSmallSheet,
}

public enum SignatureAnchor
{
    TopRight,
    BottomCenter,
}
