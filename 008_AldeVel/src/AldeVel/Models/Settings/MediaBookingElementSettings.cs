namespace AldeVel.Models.Settings
{
}
