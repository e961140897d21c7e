/*
 * Checks how ShareModel's tick list updates its flags: removing one of two ticked files clears
 * ResourceChecked but leaves IsChecked, and IsChenkListNull reads true while one file is ticked
 * and false once none are.
 */
using valrarex.Models;
using Xunit;

namespace valrarex.Tests
{
    /// <summary>
    /// The share browser's ticked files, which 保存到我的云盘 and 下载 act on.
    /// </summary>
    public class ShareTests
    {
        [Fact]
        public void UntickingAFileClearsSelectAllButNotTheSharesOwnRow()
        {
            ShareModel share = new ShareModel { IsChecked = true, ResourceChecked = true };
            File_Info_Model a = new File_Info_Model();
            File_Info_Model b = new File_Info_Model();
            share.CheckListAdd(a);
            share.CheckListAdd(b);

            share.CheckListDelete(a);

            Assert.True(share.IsChenkListNull);
            Assert.False(share.ResourceChecked);
            Assert.True(share.IsChecked);
            share.CheckListDelete(b);
            Assert.False(share.IsChenkListNull);
        }
    }
}
