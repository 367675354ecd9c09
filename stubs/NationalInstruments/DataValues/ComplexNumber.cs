// Stand-in for the host framework's ComplexNumber: a complex value (real and imaginary parts as doubles here).
namespace NationalInstruments.DataValues
{
    public class ComplexNumber
    {
        public ComplexNumber(double real, double imaginary)
        {
            Real = real;
            Imaginary = imaginary;
        }

        public double Real { get; }

        public double Imaginary { get; }
    }
}
