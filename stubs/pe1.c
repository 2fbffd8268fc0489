/* Stand-in for pe1.dll, the DLL under test (normally written in assembly for Windows), so that
   PE1.exe has something to check here. Build it beside PE1.exe:
   gcc -shared -fPIC -o out/pe1.dll stubs/pe1.c */

/* The sum of the divisors of n below n: 12 gives 1+2+3+4+6 = 16, 1 gives 0. */
int aliquotSum(int n)
{
    int sum = 0;
    for (int i = 1; i < n; i++)
    {
        if (n % i == 0) sum += i;
    }
    return sum;
}

/* -1 for deficient, 0 for perfect and 1 for abundant. */
int classify(int n)
{
    int sum = aliquotSum(n);
    return (sum > n) - (sum < n);
}
