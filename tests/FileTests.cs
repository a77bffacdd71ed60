/*
 * Checks file.aspx, which sends a file from under site.Root in one of four ways: whole as an
 * attachment, from a byte range, as a scaled JPEG when w and h are given, or as a message when the
 * file is missing. xunit makes a new instance for each test, so the constructor writes the
 * 25000-byte file afresh every time.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using Xunit;

[Collection("site")]
public class FileTests
{
    readonly Site site;
    /// <summary>
    /// i * 7 is cut to a byte, which gives a body that differs from one offset to the next within
    /// any 256 bytes. A range sent from the wrong start therefore fails the comparison.
    /// </summary>
    readonly byte[] data = Enumerable.Range(0, 25000).Select(i => (byte)(i * 7)).ToArray();

    public FileTests(Site site)
    {
        this.site = site;
        Directory.CreateDirectory(Path.Combine(site.Root, "upload/download"));
        File.WriteAllBytes(Path.Combine(site.Root, "upload/download/data.bin"), data);
    }

    [Fact]
    public void DownloadSendsTheWholeFileAsAnAttachment()
    {
        var response = site.Browser().GetAsync("file.aspx?path=upload/download/data.bin").Result;
        Assert.Equal("data.bin", response.Content.Headers.ContentDisposition.FileName);
        Assert.Equal(data, response.Content.ReadAsByteArrayAsync().Result);
    }

    [Fact]
    public void DownloadResumesFromTheRangeAsked()
    {
        var request = new HttpRequestMessage(HttpMethod.Get, "file.aspx?path=upload/download/data.bin");
        request.Headers.Add("Range", "bytes=10000-");
        var response = site.Browser().SendAsync(request).Result;
        Assert.Equal(HttpStatusCode.PartialContent, response.StatusCode);
        // "bytes=10000-" asks for everything from offset 10000. For 25000 bytes that is 10000 to
        // 24999, which is 15000 bytes.
        Assert.Equal("bytes 10000-24999/25000", response.Content.Headers.ContentRange.ToString());
        Assert.Equal(data.Skip(10000), response.Content.ReadAsByteArrayAsync().Result);
    }

    [Fact]
    public void ThumbnailKeepsTheProportionsAndNeverEnlarges()
    {
        var browser = site.Browser();
        File.WriteAllBytes(Path.Combine(site.Root, "upload/download/code.gif"), browser.GetByteArrayAsync(AdminTests.CodeImage(browser)).Result); // 36 x 16
        (int, int) Size(string query)
        {
            byte[] jpeg = site.Browser().GetByteArrayAsync("file.aspx?path=upload/download/code.gif&" + query).Result;
            // The JPEG SOF0 segment starts with FF C0. Its height is at offsets 5 to 6 and its
            // width at 7 to 8, high byte first, so Size returns (width, height).
            int sof = Enumerable.Range(0, jpeg.Length - 1).First(i => jpeg[i] == 0xFF && jpeg[i + 1] == 0xC0);
            return (jpeg[sof + 7] * 256 + jpeg[sof + 8], jpeg[sof + 5] * 256 + jpeg[sof + 6]);
        }
        // The code image is 36 by 16. w=18 halves it to 18 by 8, while w=100 and h=100 would
        // enlarge it, so it stays 36 by 16.
        Assert.Equal((18, 8), Size("w=18&h=100"));
        Assert.Equal((36, 16), Size("w=100&h=100"));
    }

    [Fact]
    public void MissingFileIsSaidSo()
    {
        Assert.Equal("file are not found.", site.Get("file.aspx?path=upload/download/none.bin"));
    }
}
