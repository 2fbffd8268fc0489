/* Test data: a wrong pe1.dll, whose aliquotSum is off by one and whose classify is right. */
#define aliquotSum rightAliquotSum
#include "../stubs/pe1.c"
#undef aliquotSum

int aliquotSum(int n)
{
    return rightAliquotSum(n) + 1;
}
