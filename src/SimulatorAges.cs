/*
 * Age groups: Adult is 0 and the default, Geriatric is 1.
 */
namespace ObbeNor
{
    enum SimulatorAges
    {
        Adult = 0,
        Geriatric = 1

    }
}
