// Stands in for Evvezo.ContentTool (the older Evvezo name of the content tool; InitController uses it): the remote song catalogue.
// The tool itself is shared with Amanotes.ContentTool (see ContentCatalogFile.cs); here are its Evvezo names.
using System;
using StandIns;

namespace Evvezo.ContentTool
{
    public enum AmaContentResultCode { SUCCEESS, FAIL }

    public enum AmaContentSortingType { DESCENDING }

    public class AmaInfoWithContent : ContentSong { }

    public class AmaInfoWithContentResult : ContentResult<AmaContentResultCode, AmaInfoWithContent> { }

    public sealed class AmaContentTool : ContentTool<AmaContentResultCode, AmaInfoWithContent, AmaInfoWithContentResult>
    {
        AmaContentTool() { }

        public static void InitSortingType(AmaContentSortingType sortingType) =>
            SortNewestFirst(sortingType == AmaContentSortingType.DESCENDING);

        public static void LoadDataWithContentFiles(Action<AmaInfoWithContentResult> onDone) =>
            Load(onDone, AmaContentResultCode.SUCCEESS, AmaContentResultCode.FAIL);
    }
}
