namespace SetupAndCalibration
{
    class StandardMessages
    {
    }
}
