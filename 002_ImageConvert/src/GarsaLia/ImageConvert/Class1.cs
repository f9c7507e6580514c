namespace GarsaLia.ImageConvert
{
};
