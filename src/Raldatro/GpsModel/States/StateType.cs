/*
 * The two payment states an order can be in: unpaid, or paid successfully.
 */
namespace Raldatro.GpsModel.States
{
    public enum StateType
    {
        unpaid,
        paySuccess
    }
}
