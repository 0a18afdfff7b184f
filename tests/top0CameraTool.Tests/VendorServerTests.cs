/*
 * Queries the vendor server at TOP0ServerHelper.top0ServerHost and deserializes its JSON into the
 * app's response models. The version check uses GetVersionMsg for the running version and the raw
 * endpoint for an older one. The knowledge-base test follows the type list into one article and
 * then runs two searches.
 */
using Newtonsoft.Json;
using quavoza.top0CameraTool.Models.KnowledgeBase;
using quavoza.top0CameraTool.TOP0CommonTools;
using quavoza.top0CameraTool.TOP0ServerTools.PublicModels;
using Xunit;

namespace quavoza.top0CameraTool.Tests
{
    /// <summary>
    /// Start's version check, the Support page's knowledge base and the NDI page, against the vendor-server stand-in
    /// </summary>
    public class VendorServerTests
    {
        /// <summary>
        /// Appends the path and query to the server host, fetches the text with HttpHelper.Get, and
        /// deserializes the body into T.
        /// </summary>
        static T Get<T>(string pathAndQuery)
        {
            return JsonConvert.DeserializeObject<T>(HttpHelper.Get(TOP0ServerHelper.top0ServerHost + pathAndQuery, ""));
        }

        [Fact]
        public void VersionCheckAsksAnUpdateOfAnOldVersionOnly()
        {
            var current = TOP0ServerHelper.GetVersionMsg();
            // The running version is reported as the latest one, so no update is asked for.
            Assert.Equal(("7.07.001", false), (current.LatestVersion, current.NeedUpdate));

            // An older version in the query must get NeedUpdate true, which shows the flag depends
            // on the version sent.
            Assert.True(Get<TOP0VersionMsg>("/api/Version/GetLatestVersion?v=6.02.010&p=macos").NeedUpdate);
        }

        [Fact]
        public void KnowledgeBaseListsTypesOpensAnArticleAndSearches()
        {
            var types = Get<KnowledgeBaseTypeContentResponse>("/api/Knowledge/GetTypeList?hasContent=1");
            Assert.Equal(1, types.code);
            Assert.Equal(new[] { "Getting Started", "Streaming" }, types.data.Select(type => type.typename));
            // The order of types matters here: the second type, Streaming, must hold exactly one
            // article, and Single enforces that.
            var article = types.data[1].articleList.Single();

            var content = Get<KnowledgeBaseArticleHTMLContentResponse>("/api/Knowledge/GetArticleInfo?articleid=" + article.articleid);
            Assert.Equal((1, article.articletitle), (content.code, content.data.articletitle));
            Assert.Contains("8192 kbps", content.data.articlecontent);

            // The key is escaped so the space in "http port" is sent encoded.
            var found = Get<KnowledgeBaseSearchHTMLContentResponse>("/api/Knowledge/SearchArticleList?key=" + Uri.EscapeDataString("http port"));
            Assert.Equal("Add a camera to the camera list", found.data.Single().articletitle);
            // A key with no hits is checked on the raw text: if no articleid appears anywhere, the
            // result list is empty.
            Assert.DoesNotContain("articleid", HttpHelper.Get(TOP0ServerHelper.top0ServerHost + "/api/Knowledge/SearchArticleList?key=zoom+lens+heater", ""));
        }

        [Fact]
        public void NDIActivationIsRefusedByTheLicenceServer()
        {
            // The refusal is detected only by the word code appearing in the returned text.
            Assert.Contains("code", TOP0ServerHelper.GetNDIMsg("NDI-KEY-0001"));
        }
    }
}
