// Stands in for Amanotes.ContentTool (InitController and SettingManager use it): the remote song catalogue.
// The tool itself reads the catalogue file (see ContentCatalogFile.cs); here are its Amanotes names.
using System;
using StandIns;

namespace Amanotes.ContentTool
{
    public enum AmaContentResultCode { SUCCESS, FAIL }

    public enum AmaContentSortingType { DESCENDING_BY_LATEST_UPDATED }

    public class AmaInfoWithContent : ContentSong { }

    public class AmaInfoWithContentResult : ContentResult<AmaContentResultCode, AmaInfoWithContent> { }

    public sealed class AmaContentTool : ContentTool<AmaContentResultCode, AmaInfoWithContent, AmaInfoWithContentResult>
    {
        AmaContentTool() { }

        public static void InitSortingType(AmaContentSortingType sortingType) =>
            SortNewestFirst(sortingType == AmaContentSortingType.DESCENDING_BY_LATEST_UPDATED);

        public static void LoadDataWithContentFiles(Action<AmaInfoWithContentResult> onDone) =>
            Load(onDone, AmaContentResultCode.SUCCESS, AmaContentResultCode.FAIL);
    }
}
