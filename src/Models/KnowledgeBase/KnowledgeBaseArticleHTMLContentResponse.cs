/*
 * Answer of the article request: a code, and in data one article's title, update time and content,
 * held by the nested ArticleHTMLContent.
 */
namespace quavoza.top0CameraTool.Models.KnowledgeBase
{
    /// <summary>
    /// api/Knowledge/GetArticleInfo?articleid=
    /// </summary>
    public class KnowledgeBaseArticleHTMLContentResponse
    {
        public int code { get; set; }
        public ArticleHTMLContent data { get; set; }

        public class ArticleHTMLContent
        {
            public string articletitle { get; set; }
            public string updatetime { get; set; }
            public string articlecontent { get; set; }
        }
    }
}
