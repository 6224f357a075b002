/*
 * Builds a new ResponseData on each call, so a success keeps code 0 and a failure keeps null data.
 */
namespace Raldatro.Application.Api.FormatOutput.Data
{
    public class DataSimpleFactory
    {
        public ResponseData Success(string msg, object data = null)
        {
            return new ResponseData().Success(msg, data);
        }

        public ResponseData Fail(string msg, int code = 0)
        {
            return new ResponseData().Fail(msg, code);
        }
    }
}
