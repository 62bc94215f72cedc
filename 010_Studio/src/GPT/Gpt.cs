namespace Studio.GPT.JsonProvider
{
    public interface IGptJsonProvider
    {
    }

    public sealed class GptJsonProvider : IGptJsonProvider
    {
    }
}

namespace Studio.GPT.Serializer
{
    public interface IGptSerializer
    {
    }

    public sealed class GptSerializer : IGptSerializer
    {
    }
}
