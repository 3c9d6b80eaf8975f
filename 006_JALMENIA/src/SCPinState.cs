/*
 * Smart card error values compared against the last error after the PIN is set.
 */
namespace JALMENIA
{
    enum SCPinState : uint
    {
        PIN_OK              = 0x00000000,
        SECURITY_VIOLATION  = 0x8010006A,
        INVALID_PIN         = 0x8010006B,
        SMART_CARD_LOCKED   = 0x8010006C
    };
}
