/*
 * Builds response DData: code 0 on success, or code 1 with an error text. Each call returns a new
 * object.
 */
namespace ETModel
{
    public static class ResponseUtil
    {
        public static DData Success => new DData("code", 0);

        public static DData CommonError(string error) => new DData { { "code", 1 }, { "error", error } };

        public static ETTask<DData> SuccessTask() => ETTask<DData>.FromResult(Success);
    }
}
