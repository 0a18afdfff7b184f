/*
 * An article's id and title, as listed in search and type answers.
 */
namespace quavoza.top0CameraTool.Models.KnowledgeBase
{
    public class KnowledgeBaseArticleSimpleInfo
    {
        public string articleid { get; set; }
        public string articletitle { get; set; }
    }
}
