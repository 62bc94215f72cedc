/*
 * Flat data carrier for stylized text, with the content type and style kept as plain integers.
 */
namespace Runner.Core.Models.Mapping
{
    public class StylizedTextModel
    {
        public int ContentType { get; set; }
        public int Style { get; set; }
        public bool HasParent { get; set; }
        public string TextMessage { get; set; }
        public string Data { get; set; }
    }
}
