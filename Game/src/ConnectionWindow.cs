// Imported by Battle.CardEffects.cs and holding nothing it uses: an empty declaration in this assembly lets `using ConnectionWindow;` compile.
namespace ConnectionWindow
{
}
